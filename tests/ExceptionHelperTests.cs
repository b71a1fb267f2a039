/*
 * Tests ProxyExceptionHelper with mappers that give a fixed answer. Together they check two
 * things: the mappers are asked in order and the first non-null answer is thrown, and a fault that
 * no mapper answers comes back as the very same object from both HandleInvoke and EndInvoke.
 */
using System.Web.Services.Protocols;
using ExceptionHelper;
using Xunit;

namespace Tests
{
    public class ExceptionHelperTests
    {
        /// <summary>
        /// Ignores the incoming fault and returns whatever it was constructed with. A null answer
        /// means no match.
        /// </summary>
        class Mapper : FaultExceptionMapperBase
        {
            readonly SoapException mAnswer;

            public Mapper(SoapException answer)
            {
                mAnswer = answer;
            }

            public override SoapException LookupAndCreateException(SoapException ex)
            {
                return mAnswer;
            }
        }

        static SoapException Fault()
        {
            return new SoapException("fault", SoapException.ServerFaultCode);
        }

        [Fact]
        public void FirstMapperWithAnAnswerWins()
        {
            SoapException first = Fault();
            // The first mapper answers null and the third answers a different fault, so throwing
            // the second one's object proves both the order and that the search stops early.
            ProxyExceptionHelper helper = new ProxyExceptionHelper(new Mapper(null), new Mapper(first), new Mapper(Fault()));
            Assert.Same(first, Assert.Throws<SoapException>(() => helper.HandleInvoke(delegate { throw Fault(); }, "Add", null)));
        }

        [Fact]
        public void UnmatchedFaultIsRethrownAsItWas()
        {
            SoapException fault = Fault();
            ProxyExceptionHelper helper = new ProxyExceptionHelper(new Mapper(null));
            Assert.Same(fault, Assert.Throws<SoapException>(() => helper.HandleInvoke(delegate { throw fault; }, "Add", null)));
            // The end-of-async path must apply the same rule as the synchronous one.
            Assert.Same(fault, Assert.Throws<SoapException>(() => helper.EndInvoke(delegate { throw fault; }, null)));
        }
    }
}
