/*
 * Finds a public static method named Mock on T by reflection and calls it with no arguments; when
 * there is none, or the lookup or call throws, it returns default, which is null for classes.
 */
using System;
using System.Reflection;

namespace NorvoTro.Models
{
    public static class MockData
    {
        public static T GetMock<T>()
        {
            try
            {
                MethodInfo methodInfo = typeof(T).GetMethod(
                    name: "Mock", 
                    bindingAttr: BindingFlags.Public | BindingFlags.Static | BindingFlags.InvokeMethod);
                
                if (methodInfo != null)
                    return (T) methodInfo.Invoke(
                        obj: null,
                        parameters: null);
            }
            catch (Exception)
            {
                // ignored
            }
            return default;
        }

    }
}
