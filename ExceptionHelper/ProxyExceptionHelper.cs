/*
 * Wraps SOAP proxy calls so that a SoapException raised by a synchronous call, by EndInvoke, or
 * handed to an async completion callback is offered to the mappers. Mappers are tried in the order
 * given to the constructor, and the first non-null replacement is thrown or passed on. If no
 * mapper matches, the original fault goes through unchanged.
 */
using System;
using System.Web.Services.Protocols;
using System.Reflection;

namespace ExceptionHelper
{
    /// <summary>
    /// Converts SOAP faults to mapped exceptions
    /// </summary>
    public class ProxyExceptionHelper
    {
        public delegate Object[] InvokeDelegate(string methodName, Object[] parameters);

        public delegate Object[] EndInvokeDelegate(System.IAsyncResult asyncResult);

        public delegate void InvokeAsyncDelegate(string methodName,
            Object[] parameters,
            System.Threading.SendOrPostCallback callback, 
            Object userState);

        /// <summary>
        /// The constructor stores the caller's array as given. With no arguments it is empty, so no
        /// fault is ever mapped. A null array makes LookupException throw when a fault arrives.
        /// </summary>
        FaultExceptionMapperBase[] mExceptionMappers;

        public ProxyExceptionHelper(params FaultExceptionMapperBase[] exceptionMappers)
        {
            mExceptionMappers = exceptionMappers;
        }

        public Object[] HandleInvoke(InvokeDelegate invoke, string methodName, Object[] parameters)
        {
            try
            {
                return invoke(methodName, parameters);
            }
            catch (SoapException soapException)
            {
                LookupExceptionAndThrowIfFound(soapException);
                // A bare throw rethrows the original fault with its stack trace intact when no
                // mapper returned a replacement.
                throw;
            }

        }

        public Object[] EndInvoke(EndInvokeDelegate endInvoke, System.IAsyncResult asyncResult)
        {
            try
            {
                return endInvoke(asyncResult);
            }
            catch (SoapException soapException)
            {
                LookupExceptionAndThrowIfFound(soapException);
                throw;
            }
        }


        public void InvokeAsync(InvokeAsyncDelegate invokeAsync, string methodName,
            Object[] parameters, 
            System.Threading.SendOrPostCallback callback, Object userState)
        {
            //wrapper user async callback to capture Soap exceptions and convert to something more user friendly
            invokeAsync(methodName, parameters, new System.Threading.SendOrPostCallback(InvokeCallback), new object[] { callback, userState });
        }

        void InvokeCallback(Object arg)
        {
            InvokeCompletedEventArgs args = ((InvokeCompletedEventArgs)arg);
            Object[] realUserState = (Object[])args.UserState;
            SoapException soapException = null;
            // Errors that are not a SoapException, and faults no mapper recognises, are passed on
            // unchanged.
            if (args.Error != null && args.Error is SoapException) soapException = LookupException((SoapException)args.Error);
            // The event args are rebuilt through reflection with NonPublic binding. The rebuilt
            // copy carries the mapped error and the caller's own userState in place of the packed
            // array.
            InvokeCompletedEventArgs e = (InvokeCompletedEventArgs)Activator.CreateInstance(typeof(InvokeCompletedEventArgs),
                BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.CreateInstance,
                 Type.DefaultBinder,
               new object[] { args.Results, (soapException != null) ? soapException : args.Error, args.Cancelled, realUserState[1] }, null);

            //fire real user callback
            ((System.Threading.SendOrPostCallback)realUserState[0])(e);
        }

        void LookupExceptionAndThrowIfFound(SoapException soapException)
        {
            SoapException newSoapException = LookupException(soapException);
            if (newSoapException != null) throw newSoapException;
        }

        SoapException LookupException(SoapException soapException)
        {
            foreach (FaultExceptionMapperBase exceptionMapper in mExceptionMappers)
            {
                SoapException newSoapException = exceptionMapper.LookupAndCreateException(soapException);
                if (newSoapException != null) return newSoapException;
            }
            return null;
        }
    }
}
