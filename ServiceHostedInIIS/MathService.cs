using System;
using System.Web.Services;
using System.Web.Services.Protocols;
using Contract.Client.Faults;

namespace ServiceHostedInIIS
{
    /// <summary>
    /// The Math service of MathService.wsdl. Its faults are thrown as the exception classes that
    /// GenerateFaultWrappersFromWsdl wrote, so the detail goes out as the contract declares it.
    /// </summary>
    [WebService(Namespace = "urn:CALVOVEX:Framework:FaultHandling:Example")]
    public class MathService : WebService
    {
        [WebMethod]
        public int Add(int a, int b)
        {
            try
            {
                return checked(a + b);
            }
            catch (OverflowException)
            {
                ArithmeticOverflowFault detail = new ArithmeticOverflowFault();
                detail.LowerBound = int.MinValue;
                detail.UpperBound = int.MaxValue;
                throw new ArithmeticOverflowFaultException(SoapException.ClientFaultCode, detail);
            }
        }

        [WebMethod]
        public int Divide(int a, int b)
        {
            if (b == 0)
                throw new DivideByZeroFaultException(SoapException.ClientFaultCode, new DivideByZeroFault());
            return a / b;
        }
    }
}
