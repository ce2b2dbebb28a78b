namespace Nexus
{
    /// <summary>
    /// One custom calculation: the variable OutputVar receives the value of Formula.
    /// </summary>
    public class TagCalculation
    {
        public TagCalculation(string outputVar, string formula)
        {
            OutputVar = outputVar;
            Formula = formula;
        }

        public string OutputVar { get; }

        public string Formula { get; }
    }
}
