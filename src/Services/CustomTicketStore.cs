using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.Extensions.Caching.Distributed;

namespace Master.Services
{
    /// <summary>
    /// Provides a custom implementation of ITicketStore that stores authentication tickets in a distributed cache.
    /// </summary>
    /// <remarks>
    /// This store enables scenarios where authentication tickets need to be shared across multiple servers.
    /// </remarks>
    public class CustomTicketStore : ITicketStore
    {
        /// <summary>
        /// Every key starts with this prefix, which keeps session entries apart from other data in
        /// a shared cache.
        /// </summary>
        private const string KeyPrefix = "AuthSessionStore-";
        private readonly IDistributedCache _distributedCache;
        private readonly TicketSerializer _ticketSerializer = TicketSerializer.Default;

        /// <summary>
        /// Initializes a new instance of the <see cref="CustomTicketStore"/> class.
        /// </summary>
        /// <param name="distributedCache">The distributed cache to use for storing tickets.</param>
        public CustomTicketStore(IDistributedCache distributedCache)
        {
            _distributedCache = distributedCache;
        }

        /// <summary>
        /// Stores a new authentication ticket using a generated GUID as the key.
        /// </summary>
        /// <param name="ticket">The authentication ticket to store.</param>
        /// <returns>The generated key for the stored ticket.</returns>
        public async Task<string> StoreAsync(AuthenticationTicket ticket)
        {
            // A fresh GUID per login gives each session its own key, so two stores never overwrite
            // each other.
            var key = $"{KeyPrefix}{Guid.NewGuid()}";
            await RenewAsync(key, ticket);
            return key;
        }

        /// <summary>
        /// Renews an existing authentication ticket with updated expiration.
        /// </summary>
        /// <param name="key">The key of the ticket to renew.</param>
        /// <param name="ticket">The updated authentication ticket.</param>
        /// <returns>A task representing the asynchronous operation.</returns>
        public async Task RenewAsync(string key, AuthenticationTicket ticket)
        {
            // When the ticket has no ExpiresUtc, the entry is written with no expiration here. It
            // then stays until removed or evicted by the cache.
            var cacheEntryOptions = new DistributedCacheEntryOptions();

            if (ticket.Properties.ExpiresUtc.HasValue)
            {
                // The cache entry expires at the same moment as the ticket, so an expired session
                // cannot be read back.
                cacheEntryOptions.SetAbsoluteExpiration(ticket.Properties.ExpiresUtc.Value);
            }

            // The same write serves both store and renew. Renewing replaces the bytes and resets
            // the expiration.
            await _distributedCache.SetAsync(key, _ticketSerializer.Serialize(ticket), cacheEntryOptions);
        }

        /// <summary>
        /// Retrieves an authentication ticket by its key.
        /// </summary>
        /// <param name="key">The key of the ticket to retrieve.</param>
        /// <returns>The retrieved authentication ticket.</returns>
        public async Task<AuthenticationTicket?> RetrieveAsync(string key)
        {
            var bytes = await _distributedCache.GetAsync(key);
            // A missing or evicted key yields null, which the authentication handler treats as no
            // session.
            return bytes == null ? null : _ticketSerializer.Deserialize(bytes);
        }

        /// <summary>
        /// Removes an authentication ticket from the store.
        /// </summary>
        /// <param name="key">The key of the ticket to remove.</param>
        /// <returns>A task representing the asynchronous operation.</returns>
        public async Task RemoveAsync(string key)
        {
            await _distributedCache.RemoveAsync(key);
        }
    }
}
