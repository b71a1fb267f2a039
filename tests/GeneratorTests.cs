/*
 * Runs the fault wrapper generator against the Math contract and checks its output file by text
 * search. It covers C# and Visual Basic type sources, type sources loaded from an assembly, and a
 * WSDL with two fault elements sharing a name. It also checks each error case, which must print a
 * message and leave no file behind.
 */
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

        /// <summary>
        /// Visual Basic type source for the language test. The XmlType namespace matches the
        /// contract's fault elements, and the test expects the wrappers to reference
        /// VbFaults.ArithmeticOverflowFault as the detail type.
        /// </summary>
        const string VisualBasicFaults = @"Namespace VbFaults
    <System.Xml.Serialization.XmlType(AnonymousType:=True, Namespace:=""urn:CALVOVEX:Framework:FaultHandling:Example""), System.Xml.Serialization.XmlRoot(Namespace:=""urn:CALVOVEX:Framework:FaultHandling:Example"")> _
    Public Class ArithmeticOverflowFault
    End Class
    <System.Xml.Serialization.XmlType(AnonymousType:=True, Namespace:=""urn:CALVOVEX:Framework:FaultHandling:Example""), System.Xml.Serialization.XmlRoot(Namespace:=""urn:CALVOVEX:Framework:FaultHandling:Example"")> _
    Public Class DivideByZeroFault
    End Class
End Namespace";

        /// <summary>
        /// Two elements named Fault, one in urn:a and one in urn:b, each used as the detail of one
        /// fault of the single operation.
        /// </summary>
        const string SameNamedFaults = @"<definitions xmlns=""http://schemas.xmlsoap.org/wsdl/"" xmlns:s=""http://www.w3.org/2001/XMLSchema"" xmlns:a=""urn:a"" xmlns:b=""urn:b"" targetNamespace=""urn:a"">
  <types>
    <s:schema targetNamespace=""urn:a""><s:element name=""Fault""><s:complexType /></s:element></s:schema>
    <s:schema targetNamespace=""urn:b""><s:element name=""Fault""><s:complexType /></s:element></s:schema>
  </types>
  <message name=""In"" />
  <message name=""FaultA""><part name=""detail"" element=""a:Fault"" /></message>
  <message name=""FaultB""><part name=""detail"" element=""b:Fault"" /></message>
  <portType name=""Soap"">
    <operation name=""Run""><input message=""a:In"" /><fault name=""FaultA"" message=""a:FaultA"" /><fault name=""FaultB"" message=""a:FaultB"" /></operation>
  </portType>
</definitions>";

        /// <summary>
        /// C# types matching the two Fault elements by name and namespace.
        /// </summary>
        const string SameNamedFaultTypes = @"namespace A { [System.Xml.Serialization.XmlType(Namespace = ""urn:a"")] public class Fault { } }
namespace B { [System.Xml.Serialization.XmlType(Namespace = ""urn:b"")] public class Fault { } }";

        /// <summary>
        /// GetTempFileName creates the file, so it is deleted to make the read prove the generator
        /// wrote it. Empty standard output means no error was printed.
        /// </summary>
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
            // With /g given, the test expects the mapper class alongside the exception classes.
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
        public void NumbersTheClassOfAFaultElementNamedAsOneInAnotherNamespace()
        {
            string wsdl = Path.GetTempFileName() + ".wsdl", types = Path.GetTempFileName() + ".cs";
            File.WriteAllText(wsdl, SameNamedFaults);
            File.WriteAllText(types, SameNamedFaultTypes);
            // A second /i follows the default one. Both elements map to classes named Fault, so
            // the wrapper classes must become FaultException and Fault1Exception.
            string code = Generate("/i " + wsdl + " /ext Contract/Faults.cs /ext " + types + " /ns Wrappers");
            Assert.Contains("public class FaultException", code);
            Assert.Contains("public class Fault1Exception", code);
        }

        [Fact]
        public void ImportsTypesFromAnAssembly()
        {
            // The /ext argument here is a compiled assembly, the one holding the proxy, instead of
            // a source file.
            Assert.Contains("public class DivideByZeroFaultException", Generate("/ext " + typeof(Contract.Client.MathService).Assembly.Location + " /ns Wrappers"));
        }

        /// <summary>
        /// The cases are: no type source, which names the first unmatched element; a .wsdl file
        /// given to /ext; an unknown language, where only the message prefix is checked; and /v,
        /// which prints the exception's type and message.
        /// </summary>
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
            // In every failure the output path must still not exist.
            Assert.False(File.Exists(output));
        }

        [Fact]
        public void PrintsUsageWithoutAnOutputFile()
        {
            // Leaving out /o makes the generator print its usage text.
            Assert.StartsWith("Usage: GenerateFaultWrappersFromWsdl", Programs.Run(Generator, "/i Contract/MathService.wsdl"));
        }
    }
}
