/*
 * Directory person model with photo URLs, a search filter and a sample instance. The photo URLs
 * are rebuilt on every read from Id and the current picture token held by AccountStore, so they
 * follow a refreshed token.
 */
using System;
using System.Runtime.Serialization;
using NorvoTro.Authentication;
using NorvoTro.Extensions;

namespace NorvoTro.Models
{
    public class Person
    {
        public string Id { get; set; }
        public string Url { get; set; }
        public string DisplayName { get; set; }
        public string GivenName { get; set; }
        public string Surname { get; set; }
        public string Mail { get; set; }
        public string Photo { get; set; }
        public string TelephoneNumber { get; set; }
        public string MobileNumber { get; set; }
        public string Department { get; set; }
        public string Title { get; set; }
        public string Office { get; set; }
        public string PersonalTitle { get; set; }
        public string[] Affiliations { get; set; }
        public DateTime UpdatedAt { get; set; }
        public string Uid { get; set; }
        public string EmployeeId { get; set; }

        /// <summary>
        /// Asks for a 60 by 60 crop anchored at the top; PhotoUrl asks for 500 by 500. A null
        /// picture token leaves access_token empty.
        /// </summary>
        [IgnoreDataMember]
        public Uri PhotoUrlThumb => new Uri($"https://api.school.example/pictures/{Id}.jpg?access_token={AccountStore.Default.PictureToken}&height=60&width=60&mode=crop&anchor=top");

        [IgnoreDataMember]
        public Uri PhotoUrl => new Uri($"https://api.school.example/pictures/{Id}.jpg?access_token={AccountStore.Default.PictureToken}&height=500&width=500&mode=crop&anchor=top");

        /// <summary>
        /// Case-insensitive substring search over display name, personal title and department; a
        /// null field simply does not match.
        /// </summary>
        public bool Match(string text)
        {
            return DisplayName.ContainsCaseIntensitive(text) ||
                   PersonalTitle.ContainsCaseIntensitive(text) ||
                   Department.ContainsCaseIntensitive(text);
        }

        /// <summary>
        /// Fixed sample returned by MockDataService and reachable through
        /// MockData.GetMock&lt;Person&gt;.
        /// </summary>
        public static Person Mock()
        {
            var person = new Person();
            person.Id = "I000001";
            person.DisplayName = "Sam de Vries";
            person.GivenName = "Sam";
            person.Surname = "De Vries";
            person.Mail = "sam@company.example";
            person.Department = "Development";
            person.Title = "Best employee";
            person.Affiliations = new[] {"User"};
            person.UpdatedAt = new DateTime(1986, 7, 28);
            person.Office = "R1 3.34a";
            person.TelephoneNumber = "+310880000000";
            person.MobileNumber = "0612345678";
            person.PersonalTitle = "vrie";
            return person;
        }
    }
}
