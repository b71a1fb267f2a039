/*
 * Base for mappers that swap a SOAP fault for a replacement exception.
 */
using System.Web.Services.Protocols;

namespace ExceptionHelper
{
    public abstract class  FaultExceptionMapperBase
    {
        public abstract SoapException LookupAndCreateException(SoapException ex);
    }
}
