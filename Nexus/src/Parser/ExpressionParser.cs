using System;
using System.Collections;
using System.Globalization;

namespace Nexus.Parser
{
    /// <summary>
    /// Evaluates a formula such as "2*(KwA+KwB)/cos(Phi)" with + - * /, parentheses, unary minus,
    /// numeric literals, variables and the function cos (radians). Variable names are looked up
    /// ignoring case and their values are strings parsed with the invariant culture. Arithmetic is
    /// double, so x/0 gives Infinity. An unknown variable or a syntax error throws.
    /// </summary>
    public class ExpressionParser
    {
        private string _formula;
        private int _pos;
        private Hashtable _variables;

        /// <summary>
        /// Parse state lives in fields, so one instance must not be used by two threads at once or
        /// re-entrantly.
        /// </summary>
        public double Parse(string formula, Hashtable variables)
        {
            _formula = formula;
            _pos = 0;
            _variables = variables;

            double result = ParseSum();
            SkipSpaces();
            // Anything left after a complete expression is rejected, such as "2 3" or "1)".
            if (_pos < _formula.Length)
            {
                throw SyntaxError();
            }
            return result;
        }

        // sum := product (('+' | '-') product)*
        private double ParseSum()
        {
            double value = ParseProduct();
            // Looping keeps + and - left-associative: "8-3-2" gives 3, not 7.
            while (true)
            {
                if (Accept('+'))
                    value += ParseProduct();
                else if (Accept('-'))
                    value -= ParseProduct();
                else
                    return value;
            }
        }

        // product := unary (('*' | '/') unary)*
        private double ParseProduct()
        {
            double value = ParseUnary();
            while (true)
            {
                if (Accept('*'))
                    value *= ParseUnary();
                else if (Accept('/'))
                    value /= ParseUnary();
                else
                    return value;
            }
        }

        // unary := '-' unary | '+' unary | primary
        private double ParseUnary()
        {
            // A unary sign binds tighter than * and / and can repeat: "2*-3" gives -6 and "--2"
            // gives 2.
            if (Accept('-'))
                return -ParseUnary();
            if (Accept('+'))
                return ParseUnary();
            return ParsePrimary();
        }

        // primary := number | '(' sum ')' | name '(' sum ')' | name
        private double ParsePrimary()
        {
            if (Accept('('))
            {
                double value = ParseSum();
                Expect(')');
                return value;
            }

            SkipSpaces();
            int start = _pos;
            // Only digits and dots make a number. There is no sign, which unary handles, and no
            // exponent, so "1e3" leaves "e3" behind and throws. "1.2.3" or a lone "." fails in
            // double.Parse.
            if (_pos < _formula.Length && (char.IsDigit(_formula[_pos]) || _formula[_pos] == '.'))
            {
                while (_pos < _formula.Length && (char.IsDigit(_formula[_pos]) || _formula[_pos] == '.'))
                    _pos++;
                return double.Parse(_formula.Substring(start, _pos - start), NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture);
            }

            if (_pos < _formula.Length && (char.IsLetter(_formula[_pos]) || _formula[_pos] == '_'))
            {
                while (_pos < _formula.Length && (char.IsLetterOrDigit(_formula[_pos]) || _formula[_pos] == '_'))
                    _pos++;
                string name = _formula.Substring(start, _pos - start);

                // Only a whole name followed by '(' is a function, so "PhiCos" stays a variable.
                if (Accept('('))
                {
                    double argument = ParseSum();
                    Expect(')');
                    if (string.Equals(name, "cos", StringComparison.OrdinalIgnoreCase))
                        return Math.Cos(argument);
                    throw new FormatException(string.Format(CultureInfo.InvariantCulture, "Unknown function '{0}' in: {1}", name, _formula));
                }
                return GetVariable(name);
            }

            throw SyntaxError();
        }

        private double GetVariable(string name)
        {
            // The exact-case lookup runs first. The scan then takes the first case-insensitive
            // match in Hashtable order, which is unspecified when keys differ only by case.
            object value = _variables[name];
            if (value == null)
            {
                foreach (DictionaryEntry entry in _variables)
                {
                    if (string.Equals((string)entry.Key, name, StringComparison.OrdinalIgnoreCase))
                    {
                        value = entry.Value;
                        break;
                    }
                }
            }
            // A key whose value is null counts as unknown.
            if (value == null)
            {
                throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, "Unknown variable '{0}' in: {1}", name, _formula));
            }
            // Values must be strings. This overload allows thousands separators, so "1,5" reads as
            // 15, not 1.5.
            return double.Parse((string)value, CultureInfo.InvariantCulture);
        }

        private bool Accept(char c)
        {
            // Skipping spaces before every token allows spaces between tokens but not inside a
            // number or name.
            SkipSpaces();
            if (_pos < _formula.Length && _formula[_pos] == c)
            {
                _pos++;
                return true;
            }
            return false;
        }

        private void Expect(char c)
        {
            if (!Accept(c))
                throw SyntaxError();
        }

        private void SkipSpaces()
        {
            while (_pos < _formula.Length && char.IsWhiteSpace(_formula[_pos]))
                _pos++;
        }

        private FormatException SyntaxError()
        {
            return new FormatException(string.Format(CultureInfo.InvariantCulture, "Syntax error at position {0} in: {1}", _pos, _formula));
        }
    }
}
