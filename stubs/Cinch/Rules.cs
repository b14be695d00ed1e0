// Stand-in for the Cinch MVVM library (not served by any registry), written from this project's callers.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Cinch
{
    /// <summary>A validation rule over one property of an object; ValidateRule answers true when the rule is broken.</summary>
    public abstract class Rule
    {
        protected Rule(string propertyName, string brokenDescription)
        {
            PropertyName = propertyName;
            Description = brokenDescription;
        }

        public string PropertyName { get; private set; }

        public string Description { get; private set; }

        public abstract bool ValidateRule(object domainObject);

        public override string ToString()
        {
            return Description;
        }

        /// <summary>The descriptions of the rules (of the one property, when named), a line each.</summary>
        internal static string Describe(IEnumerable<Rule> rules, string propertyName)
        {
            return string.Join(Environment.NewLine,
                rules.Where(r => propertyName == null || r.PropertyName == propertyName).Select(r => r.Description));
        }
    }

    /// <summary>A rule whose delegate answers true when the object breaks it.</summary>
    public class SimpleRule : Rule
    {
        private readonly Func<object, bool> _ruleDelegate;

        public SimpleRule(string propertyName, string brokenDescription, Func<object, bool> ruleDelegate)
            : base(propertyName, brokenDescription)
        {
            _ruleDelegate = ruleDelegate;
        }

        public override bool ValidateRule(object domainObject)
        {
            return _ruleDelegate(domainObject);
        }
    }

    /// <summary>
    /// A rule broken when the named property's text does not match the pattern. An empty value passes: a value that is
    /// required has a rule of its own.
    /// </summary>
    public class RegexRule : Rule
    {
        private readonly Regex _regex;

        public RegexRule(string propertyName, string brokenDescription, string regex)
            : base(propertyName, brokenDescription)
        {
            _regex = new Regex(regex);
        }

        public override bool ValidateRule(object domainObject)
        {
            var property = domainObject.GetType().GetProperty(PropertyName);
            object value = property == null ? null : property.GetValue(domainObject, null);
            string text = value == null ? string.Empty : value.ToString();
            return text.Length > 0 && !_regex.IsMatch(text);
        }
    }
}
