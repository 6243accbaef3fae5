// Plain stand-in for the Microsoft 365 directory client (Microsoft.Graph 4.54.0 needs
// Microsoft.Graph.Core 2.x, which is not served here): the members the project calls. The
// directory cannot be reached, so every request answers an empty last page.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace Microsoft.Graph
{
    public static class Constants
    {
    }

    public interface IAuthenticationProvider
    {
        Task AuthenticateRequestAsync(HttpRequestMessage request);
    }

    public class DelegateAuthenticationProvider : IAuthenticationProvider
    {
        private readonly Func<HttpRequestMessage, Task> _authenticate;

        public DelegateAuthenticationProvider(Func<HttpRequestMessage, Task> authenticate)
        {
            _authenticate = authenticate;
        }

        public Task AuthenticateRequestAsync(HttpRequestMessage request)
        {
            return _authenticate(request);
        }
    }

    public class GraphServiceClient
    {
        /// <summary>
        /// The authentication provider is ignored in this stub, so its delegate never runs.
        /// </summary>
        public GraphServiceClient(IAuthenticationProvider authenticationProvider)
        {
        }

        public UserRequestBuilder Me { get; } = new UserRequestBuilder();
        public CollectionRequestBuilder<User> Users { get; } = new CollectionRequestBuilder<User>();
    }

    public class UserRequestBuilder
    {
        public CollectionRequestBuilder<Contact> Contacts { get; } = new CollectionRequestBuilder<Contact>();
    }

    public class CollectionRequestBuilder<T>
    {
        public CollectionRequest<T> Request()
        {
            return new CollectionRequest<T>();
        }
    }

    public class CollectionRequest<T>
    {
        public CollectionRequest<T> Top(int count)
        {
            return this;
        }

        /// <summary>
        /// Sends no request and returns an empty page with a null NextPageRequest, whereas
        /// Microsoft Graph's client calls the service; Top above ignores its count.
        /// </summary>
        public Task<CollectionPage<T>> GetAsync()
        {
            return Task.FromResult(new CollectionPage<T>());
        }
    }

    public class CollectionPage<T> : List<T>
    {
        public IList<T> CurrentPage => this;
        public CollectionRequest<T> NextPageRequest => null;
    }

    public class User
    {
        public string DisplayName { get; set; }
        public string MobilePhone { get; set; }
        public IEnumerable<string> BusinessPhones { get; set; }
    }

    public class Contact
    {
        public string DisplayName { get; set; }
        public string MobilePhone { get; set; }
        public IEnumerable<string> BusinessPhones { get; set; }
        public IEnumerable<string> HomePhones { get; set; }
    }
}
