/*
 * Signals that SecurityConfiguration failed validation during
 * AuthenticationConfiguration.Configure.
 */
using System;

namespace PelsaVik.Services.Common.ASPNet.Security
{
    public class AuthenticationConfigurationException : Exception
    {
        public AuthenticationConfigurationException(string message) : base(message)
        {

        }
    }
}
