// Plain stand-in for the Google People service (Google.Apis.People.v1 is not served here): the
// members the project calls. The directory cannot be reached, so every list answers no people.
using System.Collections.Generic;
using Google.Apis.People.v1.Data;
using Google.Apis.Services;

namespace Google.Apis.People.v1
{
    public class PeopleService
    {
        /// <summary>
        /// The initializer is ignored in this stub, so no credentials are used.
        /// </summary>
        public PeopleService(BaseClientService.Initializer initializer)
        {
            People = new PeopleResource();
        }

        public PeopleResource People { get; }

        public static class Scope
        {
            public const string Contacts = "https://www.googleapis.com/auth/contacts";
            public const string UserinfoProfile = "https://www.googleapis.com/auth/userinfo.profile";
            public const string PlusLogin = "https://www.googleapis.com/auth/plus.login";
            public const string UserinfoEmail = "https://www.googleapis.com/auth/userinfo.email";
            public const string UserEmailsRead = "https://www.googleapis.com/auth/user.emails.read";
        }
    }

    public class PeopleResource
    {
        public ConnectionsResource Connections { get; } = new ConnectionsResource();

        public class ConnectionsResource
        {
            public ListRequest List(string resourceName)
            {
                return new ListRequest();
            }

            public class ListRequest
            {
                public string RequestMaskIncludeField { get; set; }
                public string PageToken { get; set; }

                /// <summary>
                /// Sends no request: it always returns an empty Connections list and a null
                /// NextPageToken, whereas the Google client calls the People API.
                /// </summary>
                public ListConnectionsResponse Execute()
                {
                    return new ListConnectionsResponse { Connections = new List<Person>() };
                }
            }
        }
    }
}

namespace Google.Apis.People.v1.Data
{
    public class ListConnectionsResponse
    {
        public IList<Person> Connections { get; set; }
        public string NextPageToken { get; set; }
    }

    public class Person
    {
        public IList<Name> Names { get; set; }
        public IList<PhoneNumber> PhoneNumbers { get; set; }
        public IList<Organization> Organizations { get; set; }
        public IList<EmailAddress> EmailAddresses { get; set; }
    }

    public class Name { public string DisplayName { get; set; } }

    public class PhoneNumber
    {
        public string CanonicalForm { get; set; }
        public string Value { get; set; }
    }

    public class Organization { public string Title { get; set; } }

    public class EmailAddress { public string Value { get; set; } }
}
