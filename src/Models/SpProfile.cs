/*
 * Profile model with contact, social and career fields. Its photo URLs append the picture token
 * from AccountStore and a size and crop query to PhotoUri, rebuilt on every read. PhotoUri must be
 * an absolute address without a query of its own: the appended text starts with a question mark,
 * and a null or relative value makes the Uri constructor throw. The thumbnail asks for a 60 by 60
 * crop and the full photo for 500 by 500, both anchored at the top. Mock gives a minimal sample
 * whose PhotoUri fits these rules.
 */
using System;
using System.Runtime.Serialization;
using NorvoTro.Authentication;

namespace NorvoTro.Models
{
    public class SpProfile
    {
        public string Username { get; set; }

        public string WorkPhone { get; set; }

        public string CellPhone { get; set; }

        public string Facebook { get; set; }

        public string LinkedIn { get; set; }

        public string PersonalWebsite { get; set; }

        public string[] Schools { get; set; }

        public string Twitter { get; set; }

        public string[] PastEmployers { get; set; }

        public string[] CurrentProjects { get; set; }

        public string[] Ambitions { get; set; }

        public string Contributions { get; set; }

        public string Goals { get; set; }

        public string Schedule { get; set; }

        public string PhotoUri { get; set; }

        public string ProjectDescriptions { get; set; }

        public string TelLink { get; set; }
        
        public string AboutMe { get; set; }
        
        public string Department { get; set; }

        public string DisplayName { get; set; }

        public string EmailAddress { get; set; }
        
        public string FirstName { get; set; }

        public string[] Interests { get; set; }

        public DateTime LastModified { get; set; }

        public string LastName { get; set; }

        public string Office { get; set; }

        public string[] PastProjects { get; set; }

        public string[] Responsibilities { get; set; }

        public string[] Skills { get; set; }

        public string Title { get; set; }


        [IgnoreDataMember]
        public Uri PhotoUrl => new Uri($"{PhotoUri}?access_token={AccountStore.Default.PictureToken}&height=500&width=500&mode=crop&anchor=top");

        [IgnoreDataMember]
        public Uri ThumbUrl => new Uri($"{PhotoUri}?access_token={AccountStore.Default.PictureToken}&height=60&width=60&mode=crop&anchor=top");

        public static SpProfile Mock()
        {
            return new SpProfile()
            {
                Username = "I000001",
                WorkPhone = "0880000000",
                Department = "Development",
                DisplayName = "Vries, Sam S. de",
                PhotoUri = "https://api.school.example/pictures/i000001.jpg"
            };
        }
    }
}
