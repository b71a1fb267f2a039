using System.IO;
using Xunit;

namespace Tests
{
    /// <summary>
    /// GenerateFaultWrappersFromWsdl on the Math contract. The VB case needs stubs/ on PATH for vbnc.
    /// </summary>
    public class GeneratorTests
    {
        const string Generator = "GenerateFaultWrappersFromWsdl.exe";

        const string VisualBasicFaults = @"Namespace VbFaults
    <System.Xml.Serialization.XmlType(AnonymousType:=True, Namespace:=""urn:CALVOVEX:Framework:FaultHandling:Example""), System.Xml.Serialization.XmlRoot(Namespace:=""urn:CALVOVEX:Framework:FaultHandling:Example"")> _
    Public Class ArithmeticOverflowFault
    End Class
    <System.Xml.Serialization.XmlType(AnonymousType:=True, Namespace:=""urn:CALVOVEX:Framework:FaultHandling:Example""), System.Xml.Serialization.XmlRoot(Namespace:=""urn:CALVOVEX:Framework:FaultHandling:Example"")> _
    Public Class DivideByZeroFault
    End Class
End Namespace";

        static string Generate(string arguments)
        {
            string output = Path.GetTempFileName();
            File.Delete(output);
            Assert.Equal("", Programs.Run(Generator, "/i Contract/MathService.wsdl /o " + output + " " + arguments));
            return File.ReadAllText(output);
        }

        [Fact]
        public void WritesExceptionClassesAndTheMapperFromCSharpTypes()
        {
            string code = Generate("/ext Contract/Faults.cs /ns Contract.Client.Faults /g");
            Assert.Contains("public class ArithmeticOverflowFaultException : System.Web.Services.Protocols.SoapException", code);
            Assert.Contains("public class FaultExceptionMapper : ExceptionHelper.FaultExceptionMapperBase", code);
        }

        [Fact]
        public void WritesVisualBasicFromVisualBasicTypes()
        {
            string faults = Path.GetTempFileName() + ".vb";
            File.WriteAllText(faults, VisualBasicFaults);
            string code = Generate("/ext " + faults + " /ns Wrappers /l VB");
            Assert.Contains("Public Class ArithmeticOverflowFaultException", code);
            Assert.Contains("ByVal detail As VbFaults.ArithmeticOverflowFault", code);
        }

        [Fact]
        public void ImportsTypesFromAnAssembly()
        {
            Assert.Contains("public class DivideByZeroFaultException", Generate("/ext " + typeof(Contract.Client.MathService).Assembly.Location + " /ns Wrappers"));
        }

        [Theory]
        [InlineData("", "Failed to generate classes: Unable to find an existing XML serializable type for the element named urn:CALVOVEX:Framework:FaultHandling:Example:ArithmeticOverflowFault")]
        [InlineData("/ext Contract/MathService.wsdl", "Failed to generate classes: Unknown file extension .wsdl")]
        [InlineData("/ext Contract/Faults.cs /l Cobol", "Failed to generate classes: ")]
        [InlineData("/v", "System.ApplicationException: Unable to find an existing XML serializable type")]
        public void PrintsErrorsAndWritesNoFile(string arguments, string expected)
        {
            string output = Path.GetTempFileName();
            File.Delete(output);
            Assert.Contains(expected, Programs.Run(Generator, "/i Contract/MathService.wsdl /o " + output + " " + arguments));
            Assert.False(File.Exists(output));
        }

        [Fact]
        public void PrintsUsageWithoutAnOutputFile()
        {
            Assert.StartsWith("Usage: GenerateFaultWrappersFromWsdl", Programs.Run(Generator, "/i Contract/MathService.wsdl"));
        }
    }
}
