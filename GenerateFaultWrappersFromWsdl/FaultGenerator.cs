/*
 * Generates CodeDom source for strongly typed SOAP fault exceptions described by a set of WSDL
 * documents. GenerateExceptionClasses walks every fault of every operation in every port type and,
 * for each fault whose message is a single element part, adds a SoapException subclass to the
 * shared CodeNamespace and records the element name against the class name in mFaultMappings.
 * GenerateExceptionMapper then reads that map to emit a FaultExceptionMapper class that turns a
 * generic SoapException into the matching generated exception by the name of its detail's first
 * child. GenerateExceptionClasses must therefore run first, or the emitted mapper can only return
 * null. Every fault element must already have a serializable CLR type in the existing type
 * mappings, or generation stops with an ApplicationException.
 */
#region

using System;
using System.Collections.Generic;
using System.Web.Services.Description;
using System.CodeDom;
using System.Xml.Serialization;
using System.Xml;
using System.Web.Services.Protocols;
using System.IO;

#endregion

namespace GenerateFaultWrappersFromWsdl
{
    /// <summary>
    /// One instance carries the fault map from GenerateExceptionClasses to GenerateExceptionMapper,
    /// so both calls must be made on the same object.
    /// </summary>
    internal class FaultGenerator
    {
        /// <summary>
        /// Source of the port types walked for faults; GetMessage also resolves fault message names
        /// through it.
        /// </summary>
        private ServiceDescriptionCollection mServiceDescriptionCollection;
        /// <summary>
        /// Output namespace owned by the caller; every exception class and the mapper are appended
        /// to its Types.
        /// </summary>
        private CodeNamespace mCodeNamespace;
        /// <summary>
        /// The constructor replaces this empty dictionary with the caller's reference, so lookups
        /// see whatever the caller's dictionary holds at that time.
        /// </summary>
        private Dictionary<XmlQualifiedName, string> mExistingTypeMappings = new Dictionary<XmlQualifiedName, string>();
        /// <summary>
        /// Keyed by fault detail element, valued by generated class name; its values are also
        /// searched to keep class names unique within the namespace.
        /// </summary>
        private Dictionary<XmlQualifiedName, string> mFaultMappings = new Dictionary<XmlQualifiedName, string>();

        /// <summary>
        /// Only stores references; nothing is generated until the public methods run.
        /// </summary>
        public FaultGenerator(ServiceDescriptionCollection sdc, CodeNamespace cn,
                              Dictionary<XmlQualifiedName, string> existingTypeMappings)
        {
            mCodeNamespace = cn;
            mServiceDescriptionCollection = sdc;
            mExistingTypeMappings = existingTypeMappings;
        }

        /// <summary>
        /// Faults are handled in document, port type, operation and fault order, which decides
        /// which clashing element gets the plain class name and which a numbered one. An
        /// unresolvable message aborts the run, leaving classes already added in the namespace.
        /// </summary>
        public void GenerateExceptionClasses()
        {
            foreach (ServiceDescription sd in mServiceDescriptionCollection)
            {
                foreach (PortType pt in sd.PortTypes)
                {
                    foreach (Operation o in pt.Operations)
                    {
                        foreach (OperationMessage om in o.Faults)
                        {
                            Message m = mServiceDescriptionCollection.GetMessage(om.Message);

                            // The error text names the message by namespace and local name so the
                            // broken fault reference can be found in the WSDL.
                            if (m == null)
                                throw new ApplicationException(String.Format("Unable to locate message named {0}:{1}",
                                                                             om.Message.Namespace, om.Message.Name));

                            // Only a message with exactly one part bound to a schema element
                            // yields a class; a part declared by type rather than element has an
                            // empty Element and is skipped without error, as are multi-part
                            // messages.
                            if (m.Parts.Count != 1 || m.Parts[0].Element.IsEmpty) continue;

                            MessagePart mp = m.Parts[0];
                            XmlQualifiedName elementName = mp.Element;

                            // Several operations declaring the same fault element share one
                            // generated class.
                            GenerateSoapException(elementName);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The emitted method reads the detail's first child as a qualified name, returns null for
        /// a missing or empty detail, then tests that name against each mapped element and returns
        /// a new instance of the matching generated class. If nothing matches, it also returns
        /// null, so callers get null both for empty details and for unknown faults.
        /// </summary>
        public void GenerateExceptionMapper()
        {
            CodeTypeDeclaration ctd = new CodeTypeDeclaration("FaultExceptionMapper");
            // The base type is referenced only by name; nothing here checks that it exists or
            // declares an overridable LookupAndCreateException.
            ctd.BaseTypes.Add(new CodeTypeReference("ExceptionHelper.FaultExceptionMapperBase"));

            CodeMemberMethod cmm = new CodeMemberMethod();
            cmm.Name = "LookupAndCreateException";
            cmm.Attributes = MemberAttributes.Override | MemberAttributes.Public;
            cmm.ReturnType = new CodeTypeReference(typeof (SoapException));
            cmm.Parameters.Add(new CodeParameterDeclarationExpression(new CodeTypeReference(typeof (SoapException)), "ex"));
            // Declared without a value; the else branch below returns null, so in the emitted C#
            // the local is definitely assigned before the comparisons read it.
            cmm.Statements.Add(new CodeVariableDeclarationStatement(new CodeTypeReference(typeof (XmlQualifiedName)),
                                                                    "qualifiedDetailName"));

            // Emits an if whose && short-circuits, so HasChildNodes is never read on a null
            // Detail. The name uses LocalName and NamespaceURI, so the prefix is irrelevant: a
            // detail holding a:InvalidOrder with a bound to urn:orders yields InvalidOrder in
            // urn:orders.
            cmm.Statements.Add(
                new CodeConditionStatement(
                    new CodeBinaryOperatorExpression(
                        new CodeBinaryOperatorExpression(
                            new CodePropertyReferenceExpression(new CodeVariableReferenceExpression("ex"), "Detail"),
                            CodeBinaryOperatorType.IdentityInequality, new CodePrimitiveExpression(null)),
                        CodeBinaryOperatorType.
                            BooleanAnd,
                        new CodePropertyReferenceExpression(
                            new
                                CodePropertyReferenceExpression(
                                new CodeVariableReferenceExpression("ex"),
                                "Detail"), "HasChildNodes")),
                    new CodeStatement[]
                        {
                            new CodeAssignStatement(new CodeVariableReferenceExpression("qualifiedDetailName"),
                                                    new CodeObjectCreateExpression(new CodeTypeReference(typeof (XmlQualifiedName)),
                                                                                   new
                                                                                       CodePropertyReferenceExpression(
                                                                                       new
                                                                                           CodePropertyReferenceExpression
                                                                                           (
                                                                                           new
                                                                                               CodePropertyReferenceExpression
                                                                                               (
                                                                                               new
                                                                                                   CodeVariableReferenceExpression
                                                                                                   ("ex"),
                                                                                               "Detail"),
                                                                                           "FirstChild"), "LocalName"),
                                                                                   new
                                                                                       CodePropertyReferenceExpression(
                                                                                       new
                                                                                           CodePropertyReferenceExpression
                                                                                           (
                                                                                           new
                                                                                               CodePropertyReferenceExpression
                                                                                               (
                                                                                               new
                                                                                                   CodeVariableReferenceExpression
                                                                                                   ("ex"),
                                                                                               "Detail"),
                                                                                           "FirstChild"), "NamespaceURI"))
                                ),
                        },
                    new CodeStatement[] {new CodeMethodReturnStatement(new CodePrimitiveExpression(null))}));

            // Emits one if per mapped element; since dictionary keys are distinct, at most one
            // condition can match a given name.
            foreach (KeyValuePair<XmlQualifiedName, string> kvp in mFaultMappings)
            {
                XmlQualifiedName qn = kvp.Key;

                // Namespace and name are compared with == against string literals fixed at
                // generation time. The match passes ex.Detail, an XmlNode, so the emitted new
                // expression binds to the raw-detail constructor and the detail is rewrapped
                // without being deserialized.
                cmm.Statements.Add(
                    new CodeConditionStatement(
                        new CodeBinaryOperatorExpression(
                            new CodeBinaryOperatorExpression(
                                new CodePropertyReferenceExpression(new CodeVariableReferenceExpression("qualifiedDetailName"),
                                                                    "Namespace"),
                                CodeBinaryOperatorType.ValueEquality, new CodePrimitiveExpression(qn.Namespace)), CodeBinaryOperatorType.BooleanAnd,
                            new CodeBinaryOperatorExpression(new CodePropertyReferenceExpression(new CodeVariableReferenceExpression("qualifiedDetailName"),
                                                                                                 "Name"), CodeBinaryOperatorType.ValueEquality,
                                                             new CodePrimitiveExpression(qn.Name))), new CodeStatement[] {
                                                                                                                               new
                                                                                                                                   CodeMethodReturnStatement
                                                                                                                                   (
                                                                                                                                   new
                                                                                                                                       CodeObjectCreateExpression
                                                                                                                                       (
                                                                                                                                       new
                                                                                                                                           CodeTypeReference
                                                                                                                                           (
                                                                                                                                           kvp.Value),
                                                                                                                                       new
                                                                                                                                           CodePropertyReferenceExpression(
                                                                                                                                           new
                                                                                                                                               CodeVariableReferenceExpression
                                                                                                                                               ("ex"),
                                                                                                                                           "Message"),
                                                                                                                                       new
                                                                                                                                           CodePropertyReferenceExpression(
                                                                                                                                           new
                                                                                                                                               CodeVariableReferenceExpression
                                                                                                                                               ("ex"),
                                                                                                                                           "Code"),
                                                                                                                                       new
                                                                                                                                           CodePropertyReferenceExpression(
                                                                                                                                           new
                                                                                                                                               CodeVariableReferenceExpression
                                                                                                                                               ("ex"),
                                                                                                                                           "Actor"),
                                                                                                                                       new
                                                                                                                                           CodePropertyReferenceExpression(
                                                                                                                                           new
                                                                                                                                               CodeVariableReferenceExpression
                                                                                                                                               ("ex"),
                                                                                                                                           "Detail"))
                                                                   ),
                                                           }
                            ));

            }

            // Final fallback when no mapped element matched the detail name.
            cmm.Statements.Add(new CodeMethodReturnStatement(new CodePrimitiveExpression(null)));

            ctd.Members.Add(cmm);

            // Appended after the exception classes it refers to, though their order in Types does
            // not affect compilation.
            mCodeNamespace.Types.Add(ctd);
        }

        /// <summary>
        /// Builds one SoapException subclass for a detail element with three constructors, a static
        /// SerializeTypeToXml and a TypedDetail property, and registers it in mFaultMappings only
        /// once the whole class is built.
        /// </summary>
        private void GenerateSoapException(XmlQualifiedName elementName)
        {
            // This check stops a second class being added for the same element.
            if (mFaultMappings.ContainsKey(elementName)) return;

            // The class name is the element's local name plus Exception, with its first letter
            // upper-cased: invalidOrder becomes InvalidOrderException.
            string exceptionClassName = elementName.Name + "Exception";

            if (Char.IsLower(exceptionClassName[0]))
                exceptionClassName = Char.ToUpper(exceptionClassName[0]) + exceptionClassName.Substring(1);

            // An element of the same name in another namespace gets a numbered class, for example
            // "InvalidOrder1Exception", so no two classes in the namespace share a name.
            string classNameStem = exceptionClassName.Substring(0, exceptionClassName.Length - "Exception".Length);
            // Candidates are tried from 1 upward against every class made so far, so a third
            // element named InvalidOrder ends up as InvalidOrder2Exception.
            for (int number = 1; mFaultMappings.ContainsValue(exceptionClassName); number++)
                exceptionClassName = classNameStem + number + "Exception";

            // Looked up before any CodeDom is built, so a missing type throws without leaving a
            // partial class in the namespace.
            string typeNameOfDetailElement = GetNameOfGeneratedTypeForSchemaElement(elementName);

            // The declaration is named after the final, possibly numbered, class name, which is
            // also what gets recorded in the map.
            CodeTypeDeclaration exceptionDeclarationType = new CodeTypeDeclaration(exceptionClassName);

            exceptionDeclarationType.BaseTypes.Add(typeof (SoapException));

            // Typed constructor: takes message, code, actor and a detail object of the schema
            // type, and converts the detail to XML for SoapException's XmlNode detail argument.
            CodeConstructor typedConstructor = new CodeConstructor();
            typedConstructor.Attributes = MemberAttributes.Public;
            typedConstructor.Parameters.Add(new CodeParameterDeclarationExpression(new CodeTypeReference(typeof(string)), "message"));
            typedConstructor.Parameters.Add(
                new CodeParameterDeclarationExpression(new CodeTypeReference(typeof (XmlQualifiedName)), "code"));
            typedConstructor.Parameters.Add(new CodeParameterDeclarationExpression(new CodeTypeReference(typeof (string)), "actor"));
            typedConstructor.Parameters.Add(
                new CodeParameterDeclarationExpression(new CodeTypeReference(typeNameOfDetailElement), "detail"));

            typedConstructor.BaseConstructorArgs.Add(new CodeVariableReferenceExpression("message"));
            typedConstructor.BaseConstructorArgs.Add(new CodeVariableReferenceExpression("code"));
            typedConstructor.BaseConstructorArgs.Add(new CodeVariableReferenceExpression("actor"));
            // Calls SerializeTypeToXml through the class name because base constructor arguments
            // cannot call instance members.
            typedConstructor.BaseConstructorArgs.Add(new CodeMethodInvokeExpression(
                                                         new CodeMethodReferenceExpression(
                                                             new CodeTypeReferenceExpression(new CodeTypeReference(exceptionClassName)),
                                                             "SerializeTypeToXml"), new CodeVariableReferenceExpression("detail")
                                                         ));

            exceptionDeclarationType.Members.Add(typedConstructor);

            // Raw-detail constructor: forwards an XmlNode detail unchanged; the emitted mapper
            // uses this one to rewrap a received fault.
            CodeConstructor constructorWithRawDetail = new CodeConstructor();
            constructorWithRawDetail.Attributes = MemberAttributes.Public;
            constructorWithRawDetail.Parameters.Add(new CodeParameterDeclarationExpression(typeof(string), "message"));
            constructorWithRawDetail.Parameters.Add(
                new CodeParameterDeclarationExpression(new CodeTypeReference(typeof (XmlQualifiedName)), "code"));
            constructorWithRawDetail.Parameters.Add(new CodeParameterDeclarationExpression(new CodeTypeReference(typeof (string)), "actor"));
            constructorWithRawDetail.Parameters.Add(new CodeParameterDeclarationExpression(new CodeTypeReference(typeof (XmlNode)),
                                                                                                "detail"));

            constructorWithRawDetail.BaseConstructorArgs.Add(new CodeVariableReferenceExpression("message"));
            constructorWithRawDetail.BaseConstructorArgs.Add(new CodeVariableReferenceExpression("code"));
            constructorWithRawDetail.BaseConstructorArgs.Add(new CodeVariableReferenceExpression("actor"));
            constructorWithRawDetail.BaseConstructorArgs.Add(new CodeVariableReferenceExpression("detail"));

            exceptionDeclarationType.Members.Add(constructorWithRawDetail);

            // Convenience constructor chaining through this(...) to the typed constructor with a
            // fixed message and an empty actor, so only the code and detail object are needed.
            CodeConstructor constructorWithTypedDetail = new CodeConstructor();
            constructorWithTypedDetail.Attributes = MemberAttributes.Public;
            constructorWithTypedDetail.Parameters.Add(
                new CodeParameterDeclarationExpression(new CodeTypeReference(typeof (XmlQualifiedName)), "code"));
            constructorWithTypedDetail.Parameters.Add(
                new CodeParameterDeclarationExpression(new CodeTypeReference(typeNameOfDetailElement), "detail"));

            constructorWithTypedDetail.ChainedConstructorArgs.Add(new CodePrimitiveExpression("An exception occurred"));
            constructorWithTypedDetail.ChainedConstructorArgs.Add(new CodeVariableReferenceExpression("code"));
            constructorWithTypedDetail.ChainedConstructorArgs.Add(new CodePrimitiveExpression(""));
            // Passing the typed detail variable makes the chained call bind to the typed
            // constructor, not the XmlNode one.
            constructorWithTypedDetail.ChainedConstructorArgs.Add(new CodeVariableReferenceExpression("detail"));

            exceptionDeclarationType.Members.Add(constructorWithTypedDetail);

            // Emitted body serializes the detail object into a MemoryStream, loads it into an
            // XmlDocument and wraps the resulting root in a new element named by
            // SoapException.DetailElementName, giving the detail element that SoapException
            // expects with the object's XML as its child.
            CodeMemberMethod toXmlMethod = new CodeMemberMethod();
            toXmlMethod.Name = "SerializeTypeToXml";
            toXmlMethod.Attributes = MemberAttributes.Public | MemberAttributes.Static;
            toXmlMethod.ReturnType = new CodeTypeReference(typeof (XmlElement));
            toXmlMethod.Parameters.Add(new CodeParameterDeclarationExpression(new CodeTypeReference(typeNameOfDetailElement), "detail"));

            exceptionDeclarationType.Members.Add(toXmlMethod);

            // A new XmlSerializer is created on each call for the detail type.
            toXmlMethod.Statements.Add(
                new CodeVariableDeclarationStatement(typeof (XmlSerializer), "xmlSerializer",
                                                     new CodeObjectCreateExpression(typeof (XmlSerializer),
                                                                                    new CodeTypeOfExpression(typeNameOfDetailElement))))
                ;

            toXmlMethod.Statements.Add(
                new CodeVariableDeclarationStatement(typeof (MemoryStream), "ms",
                                                     new CodeObjectCreateExpression(typeof (MemoryStream))))
                ;

            toXmlMethod.Statements.Add(
                new CodeMethodInvokeExpression(new CodeVariableReferenceExpression("xmlSerializer"),
                                       "Serialize", new CodeVariableReferenceExpression("ms"),
                                       new CodeVariableReferenceExpression("detail")));

            // Serialize leaves the stream positioned at its end; without rewinding, Load would
            // read nothing and fail.
            toXmlMethod.Statements.Add(
                new CodeMethodInvokeExpression(new CodeVariableReferenceExpression("ms"), "Seek",
                                       new CodePrimitiveExpression(0), new CodeFieldReferenceExpression(new CodeTypeReferenceExpression("System.IO.SeekOrigin"), "Begin")))
                ;

            toXmlMethod.Statements.Add(
                new CodeVariableDeclarationStatement(typeof (XmlDocument), "xmlDoc", new CodeObjectCreateExpression(typeof (XmlDocument))))
                ;

            toXmlMethod.Statements.Add(
                new CodeMethodInvokeExpression(new CodeVariableReferenceExpression("xmlDoc"),
                                       "Load", new CodeVariableReferenceExpression("ms")));

            // CreateNode returns XmlNode, so the emitted code casts to XmlElement; the name and
            // namespace come from SoapException.DetailElementName at run time, not from literals.
            toXmlMethod.Statements.Add(
                new CodeVariableDeclarationStatement(typeof (XmlElement), "rootDetail",
                                                     new CodeCastExpression(typeof (XmlElement),
                                                                            new CodeMethodInvokeExpression(new CodeVariableReferenceExpression("xmlDoc"),
                                                                                                   "CreateNode",
                                                                                                   new CodeFieldReferenceExpression(new
                                                                                                                                        CodeTypeReferenceExpression
                                                                                                                                        (
                                                                                                                                        typeof
                                                                                                                                            (
                                                                                                                                            XmlNodeType)
                                                                                                                                        ),
                                                                                                                                    "Element"),
                                                                                                   new
                                                                                                       CodePropertyReferenceExpression(
                                                                                                       new
                                                                                                           CodeFieldReferenceExpression
                                                                                                           (new
                                                                                                                CodeTypeReferenceExpression
                                                                                                                (typeof (SoapException)),
                                                                                                            "DetailElementName"),
                                                                                                       "Name"),
                                                                                                   new
                                                                                                       CodePropertyReferenceExpression(
                                                                                                       new
                                                                                                           CodeFieldReferenceExpression
                                                                                                           (new
                                                                                                                CodeTypeReferenceExpression
                                                                                                                (typeof (SoapException)),
                                                                                                            "DetailElementName"),
                                                                                                       "Namespace")))))
                ;

            // RemoveChild detaches the serialized root from the document and returns it for
            // AppendChild; both nodes belong to xmlDoc, so no ImportNode is needed.
            toXmlMethod.Statements.Add(
                new CodeMethodInvokeExpression(new CodeVariableReferenceExpression("rootDetail"),
                                       "AppendChild", new CodeMethodInvokeExpression(new CodeVariableReferenceExpression("xmlDoc"),
                                                                                     "RemoveChild",
                                                                                     new
                                                                                         CodePropertyReferenceExpression(new
                                                                                                                             CodeVariableReferenceExpression
                                                                                                                             ("xmlDoc"),
                                                                                                                         "DocumentElement")))
                    )
                ;

            // The returned element is owned by xmlDoc but not attached to it.
            toXmlMethod.Statements.Add(
                new CodeMethodReturnStatement(new CodeVariableReferenceExpression("rootDetail")))
                ;

            // Getter reverses SerializeTypeToXml: it takes the first child of the base Detail as
            // an XmlElement and deserializes it through an XmlNodeReader. It expects the layout
            // the typed constructors produce, with the serialized object as the detail's first
            // child.
            CodeMemberProperty typedDetailProperty = new CodeMemberProperty();
            typedDetailProperty.Name = "TypedDetail";
            typedDetailProperty.Type = new CodeTypeReference(typeNameOfDetailElement);
            typedDetailProperty.Attributes = MemberAttributes.Public;
            typedDetailProperty.GetStatements.Add(
                new CodeVariableDeclarationStatement(typeof (XmlElement), "detail",
                                                     new CodeCastExpression(typeof (XmlElement),
                                                                            new
                                                                                CodePropertyReferenceExpression(new
                                                                                                                    CodePropertyReferenceExpression
                                                                                                                    (new
                                                                                                                         CodeBaseReferenceExpression
                                                                                                                         (),
                                                                                                                     "Detail"),
                                                                                                                "FirstChild"))))
                ;

            typedDetailProperty.GetStatements.Add(
                new CodeVariableDeclarationStatement(typeof (XmlSerializer), "xmlSerializer",
                                                     new CodeObjectCreateExpression(typeof (XmlSerializer),
                                                                                    new CodeTypeOfExpression(typeNameOfDetailElement))))
                ;

            // Deserialize returns object, so the result is cast to the detail type; a new
            // serializer is built on every get.
            typedDetailProperty.GetStatements.Add(
                new CodeMethodReturnStatement(
                    new CodeCastExpression(typeNameOfDetailElement,
                                           new CodeMethodInvokeExpression(
                                               new CodeVariableReferenceExpression("xmlSerializer"), "Deserialize",
                                               new CodeObjectCreateExpression(typeof (XmlNodeReader),
                                                                              new CodeVariableReferenceExpression("detail"))))));

            exceptionDeclarationType.Members.Add(typedDetailProperty);

            mCodeNamespace.Types.Add(exceptionDeclarationType);

            // Recorded last, after the class is in the namespace, so the map holds only fully
            // built classes and later names are checked against this one.
            mFaultMappings[elementName] = exceptionDeclarationType.Name;
        }

        /// <summary>
        /// Resolves the CLR type name used for the detail parameters, the TypedDetail property and
        /// the typeof expressions; the string is used verbatim, so it must be resolvable where the
        /// generated code compiles.
        /// </summary>
        private string GetNameOfGeneratedTypeForSchemaElement(XmlQualifiedName elementName)
        {
            string typeName;
            
            // An element with no entry stops generation, naming the element by namespace and local
            // name.
            if (!mExistingTypeMappings.TryGetValue(elementName, out typeName))
                throw new ApplicationException(
                    string.Format("Unable to find an existing XML serializable type for the element named {0}:{1}",
                                  elementName.Namespace, elementName.Name));

            return typeName;
        }
    }
}
