/*
 * Thrown when a token's tenant or app cannot be matched.
 */
namespace PelsaVik.Services.Common.ASPNet.Security
{
    public class TokenValidationException : System.Exception
    {
        public TokenValidationException(string message)
            : base(message)
        {
        }
    }
}
