//------------------------------------------------------------------------------
// The client proxy of MathService.wsdl, in the form wsdl.exe gives it, with each call
// routed through ExceptionHelper.ProxyExceptionHelper so that faults arrive as the
// exception classes generated into Contract.Client.Faults.
//------------------------------------------------------------------------------

namespace Contract.Client {
    using System.Diagnostics;
    using System.Web.Services;
    using System.ComponentModel;
    using System.Web.Services.Protocols;
    using System;
    using System.Xml.Serialization;
    using ExceptionHelper;
    using Contract.Client.Faults;
    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="MathServiceSoap", Namespace="urn:CALVOVEX:Framework:FaultHandling:Example")]
    public partial class MathService : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        /// <summary>
        /// Built once on the first AddAsync call and then reused, so each asynchronous Add
        /// completes through OnAddOperationCompleted.
        /// </summary>
        private System.Threading.SendOrPostCallback AddOperationCompleted;
        
        /// <summary>
        /// Each proxy instance owns its own helper. It is built around the FaultExceptionMapper
        /// class that the generator writes. Every synchronous call, every EndAdd and every AddAsync
        /// goes through this helper rather than straight to the base class.
        /// </summary>
        private ProxyExceptionHelper exceptionHelper = new ProxyExceptionHelper(new FaultExceptionMapper());
        
        public MathService() {
            // Default endpoint. Callers can set Url before the first call to reach another host.
            this.Url = "http://localhost/CALVOVEX/Framework/Fault handling/Example/ServiceHostedInIIS/Service.asmx";
        }
        
        public event AddCompletedEventHandler AddCompleted;
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("urn:CALVOVEX:Framework:FaultHandling:Example/Add", RequestNamespace="urn:CALVOVEX:Framework:FaultHandling:Example", ResponseNamespace="urn:CALVOVEX:Framework:FaultHandling:Example", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public int Add(int a, int b) {
            // The base Invoke is passed as a delegate along with the operation name and arguments.
            // The helper can then run the SOAP call and act on any fault it raises before that
            // fault reaches the caller.
            object[] results = exceptionHelper.HandleInvoke(new ProxyExceptionHelper.InvokeDelegate(this.Invoke), "Add", new object[] {
                        a,
                        b});
            // With the wrapped parameter style the response holds one element, the sum, so slot 0
            // is unboxed to int.
            return ((int)(results[0]));
        }
        
        public System.IAsyncResult BeginAdd(int a, int b, System.AsyncCallback callback, object asyncState) {
            // BeginAdd calls the base BeginInvoke directly. A fault therefore surfaces only in
            // EndAdd, which is where the helper deals with it.
            return this.BeginInvoke("Add", new object[] {
                        a,
                        b}, callback, asyncState);
        }
        
        public int EndAdd(System.IAsyncResult asyncResult) {
            // The base EndInvoke is wrapped like Invoke, so the exception a caller of EndAdd sees
            // passes through the helper first.
            object[] results = exceptionHelper.EndInvoke(new ProxyExceptionHelper.EndInvokeDelegate(this.EndInvoke), asyncResult);
            return ((int)(results[0]));
        }
        
        public void AddAsync(int a, int b) {
            this.AddAsync(a, b, null);
        }
        
        public void AddAsync(int a, int b, object userState) {
            if ((this.AddOperationCompleted == null)) {
                // The null check keeps one callback delegate for every call on this proxy.
                this.AddOperationCompleted = new System.Threading.SendOrPostCallback(this.OnAddOperationCompleted);
            }
            // Unlike BeginAdd, the asynchronous start also goes through the helper. ClientTests
            // checks that the error handed to AddCompleted is an ArithmeticOverflowFaultException.
            exceptionHelper.InvokeAsync(new ProxyExceptionHelper.InvokeAsyncDelegate(this.InvokeAsync), "Add", new object[] {
                        a,
                        b}, this.AddOperationCompleted, userState);
        }
        
        private void OnAddOperationCompleted(object arg) {
            // With no subscriber the completion is dropped silently, including any error.
            if ((this.AddCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Results, Error, Cancelled and UserState are copied across unchanged. On a fault,
                // Error carries the exception and Results is not read here.
                this.AddCompleted(this, new AddCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Divide has no Begin, End or Async forms, so it can only be called synchronously.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("urn:CALVOVEX:Framework:FaultHandling:Example/Divide", RequestNamespace="urn:CALVOVEX:Framework:FaultHandling:Example", ResponseNamespace="urn:CALVOVEX:Framework:FaultHandling:Example", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public int Divide(int a, int b) {
            object[] results = exceptionHelper.HandleInvoke(new ProxyExceptionHelper.InvokeDelegate(this.Invoke), "Divide", new object[] {
                        a,
                        b});
            // The quotient returned by the service sits in slot 0, as it does for Add.
            return ((int)(results[0]));
        }
    }
    
    public delegate void AddCompletedEventHandler(object sender, AddCompletedEventArgs e);
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class AddCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal AddCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        public int Result {
            get {
                // From AsyncCompletedEventArgs, this throws if the call failed or was cancelled.
                // Reading Result after a fault therefore throws instead of indexing a missing
                // results array.
                this.RaiseExceptionIfNecessary();
                return ((int)(this.results[0]));
            }
        }
    }
}
