namespace Alrinor.Setup.Captivate.Setup
{
    /// <summary>
    /// Justifications for the code analysis messages that the pages suppress.
    /// </summary>
    public static class CdafCodingGuidelines
    {
        /// <summary>
        /// The code is generated from XAML by the designer.
        /// </summary>
        public const string AutomaticallyGenerated = "Automatically generated code";
    }
}
