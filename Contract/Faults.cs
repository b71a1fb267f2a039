namespace Contract.Client.Faults {
    
    
    /// <summary>
    /// Detail of the fault that Add answers when the sum leaves the Int32 range.
    /// </summary>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="urn:CALVOVEX:Framework:FaultHandling:Example")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="urn:CALVOVEX:Framework:FaultHandling:Example", IsNullable=false)]
    public partial class ArithmeticOverflowFault {
        
        private int lowerBoundField;
        
        private int upperBoundField;
        
        public int LowerBound {
            get {
                return this.lowerBoundField;
            }
            set {
                this.lowerBoundField = value;
            }
        }
        
        public int UpperBound {
            get {
                return this.upperBoundField;
            }
            set {
                this.upperBoundField = value;
            }
        }
    }
    
    /// <summary>
    /// Detail of the fault that Divide answers for a zero divisor.
    /// </summary>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="urn:CALVOVEX:Framework:FaultHandling:Example")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="urn:CALVOVEX:Framework:FaultHandling:Example", IsNullable=false)]
    public partial class DivideByZeroFault {
    }
}
