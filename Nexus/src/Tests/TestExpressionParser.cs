using System;
using System.Collections;
using NUnit.Framework;

namespace Nexus.Tests
{
  /// <summary>
  /// This is a test class for the ExpressionParser class.
  /// </summary>
  [TestFixture()]
  public class TestExpressionParser
  {
    /// <summary>
    /// Stores the instance to test.
    /// </summary>
    private Nexus.Parser.ExpressionParser eparser;

    /// <summary>
    /// Stores the list of variables used <see cref="ExpressionParser.Parse"/>.
    /// </summary>
    private Hashtable list;

    /// <summary>
    /// Constructor.
    /// </summary>
    public TestExpressionParser()
    {
      // Init the instance to test
      this.eparser = new Nexus.Parser.ExpressionParser();

      // Init the list of variables
      this.list = new Hashtable();
      // Keys are lower case, while the expressions write "pruebaX" and similar, so these tests
      // rely on variable lookup ignoring case.
      this.list.Add("pruebax", "10");
      this.list.Add("pruebay", "25");
      this.list.Add("pruebaz", "40");
    }

    /// <summary>
    /// Tests the Sum operator method.
    /// </summary>
    [Test()]
    public void Sum()
    {
      // Test the addition of two variables.
      double result=eparser.Parse("pruebaX+pruebaY+pruebaZ", list);

      // 10 + 25 + 40 = 75.
      Assert.AreEqual(75, result);
    }

    [Test()]
    public void CosineFunctionInName()
    {
      // Test an expression with a variable whose name contains cos
      string variable = "lanceoxygencosigua";
      // This adds to the list the fixture shares, so the key stays for later tests in the same
      // instance. Hashtable.Add throws on a duplicate key.
      this.list.Add(variable, "10");
      double result=eparser.Parse(String.Format(System.Globalization.CultureInfo.InvariantCulture, "2*({0}+1)", variable), list);

      // 2 * (10 + 1) = 22. The "cos" inside the name must not be read as the cosine function.
      Assert.AreEqual(22, result);
    }
    
    /// <summary>
    /// Tests the Multiply operator method.
    /// </summary>
    [Test()]
    public void Multiplicate()
    {
      // Test the multiplication of two variables
      double result = eparser.Parse("pruebaX*pruebaY*pruebaZ", list);

      // 10 * 25 * 40 = 10000.
      Assert.AreEqual(10000, result);
    }

    /// <summary>
    /// Tests the Multiply operator method.
    /// </summary>
    [Test()]
    public void Parenthesis()
    {
      // Test the multiplication with parenthesis of two variables
      double result=eparser.Parse("pruebaX*(pruebaY+pruebaZ)", list);

      // 10 * (25 + 40) = 650.
      Assert.AreEqual(650, result);
    }

    /// <summary>
    /// Tests the Substract operator method.
    /// </summary>
    [Test()]
    public void Substract()
    {
      // Test the subtraction of two variables.
      double result=eparser.Parse("pruebaX-pruebaY-pruebaZ", list);

      // Subtraction is left-associative: (10 - 25) - 40 = -55.
      Assert.AreEqual(-55, result);
    }

    /// <summary>
    /// Tests the division operator method.
    /// </summary>
    [Test()]
    public void Divide()
    {
      // Test the division
      double result=eparser.Parse("pruebaX/(pruebaY+pruebaZ)", list);

      // 10 / 65 = 0.153846..., compared within 1e-6.
      Assert.AreEqual(0.153846, result, 0.000001);
    }

    [Test()]
    public void DivideByZero()
    {
      // Test the division by 0
      Assert.IsTrue(System.Double.IsInfinity(eparser.Parse("pruebaX/(pruebaY-pruebaY)", list)));
    }
  }
}
