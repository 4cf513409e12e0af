/*
 * A schedule's lessons and teachers, with a step that links each lesson to its teacher and groups
 * lessons by day.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace NorvoTro.Models
{    
    public class Schedule
    {
        public string Title { get; set; } 

        public IEnumerable<Lesson> Data { get; set; }

        public int NumberOfDays { get; set; }

        public DateTime Start { get; set; }
        
        public Person[] Teachers { get; set; }

        /// <summary>
        /// On a pool thread, when Teachers is set, each lesson's Teacher becomes the first teacher
        /// whose PersonalTitle equals its abbreviation, or null. The returned query is lazy:
        /// ordering by Start and grouping by DateString run when the caller enumerates it, with
        /// days in chronological order.
        /// </summary>
        public async Task<IEnumerable<Grouping<string, Lesson>>> ToGroupedArray()
        {
            return await Task.Run(() =>
            {
                if (Teachers != null)
                {
                    foreach (var item in Data)
                    {
                        item.Teacher =
                            !string.IsNullOrEmpty(item.TeacherAbbreviation) 
                                ? Teachers.FirstOrDefault(t => t?.PersonalTitle == item.TeacherAbbreviation)
                                : null;
                    }
                }

                return from i in Data.OrderBy(i => i.Start)
                            group i by i.DateString into scheduleGroup
                            select new Grouping<string, Lesson>(scheduleGroup.Key, scheduleGroup);
            });
        }
    }
}
