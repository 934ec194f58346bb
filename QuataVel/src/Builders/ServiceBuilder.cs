/*
 * Builds a publisher service for internal use. It checks its inputs, creates an
 * InternalAuthorizationService from the identity options, and passes that service to a
 * ValvavelPublisherService together with the identifier and root URL.
 */
using QuataVel.Http.Models;
using QuataVel.Http.Services;
using QuataVel.Options;
using QuataVel.Server;
using QuataVel.Services;
using QuataVel.Services.Interfaces;
using System;

namespace QuataVel.Builders
{
    public static class ServiceBuilder
    {
        public static IValvavelPublisherService BuildInternalValvavelPublisherService(string identifier, string serviceRootUrl, IdentityOptions identityOptions)
        {
            if (identityOptions == null)
            {
                throw new ArgumentNullException(nameof(identityOptions));
            }

            // A null, empty or all-whitespace root URL is rejected before anything is built; the
            // identifier is passed on unchecked.
            if (string.IsNullOrWhiteSpace(serviceRootUrl))
            {
                throw new ArgumentNullException(nameof(serviceRootUrl));
            }

            var authorizationService = new InternalAuthorizationService(identityOptions);

            return new ValvavelPublisherService(identifier, authorizationService, serviceRootUrl);
        }
    }
}
