using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using DRABETRO.BL.Core;

namespace ProValLS.BusinessRules
{
    public abstract partial class cAppraisalSharedProperies
    {
        /// <summary>
        /// Prepares every answer of the appraisal again (question texts, validation, formulas), e.g. once the question data has been read.
        /// </summary>
        public void InitAnswerProperties()
        {
            // Answer properties that currently hold null are skipped.
            foreach (PropertyInfo property in GetAnswerProperties(GetType()).Values)
            {
                AnswerBase answer = property.GetValue(this, null) as AnswerBase;
                if (answer != null)
                    InitAnswerProperty(answer);
            }
        }

        /// <summary>
        /// A checksum of the answers that <paramref name="questions"/> names, by container ("Appraisal", "UnitType",
        /// "BusinessAcquisitionCost", ...) : it changes when any of those answers changes.
        /// </summary>
        public string computeChecksum(Dictionary<string, List<string>> questions)
        {
            StringBuilder values = new StringBuilder();
            // Containers and names are sorted ordinally, so the same answers give the same string
            // whatever order the caller lists them in.
            foreach (KeyValuePair<string, List<string>> container in questions.OrderBy(c => c.Key, StringComparer.Ordinal))
            {
                foreach (ICalculator calculator in GetChecksumCalculators(container.Key))
                {
                    Dictionary<string, PropertyInfo> answers = GetAnswerProperties(calculator.GetType());
                    foreach (string name in container.Value.OrderBy(n => n, StringComparer.Ordinal))
                    {
                        PropertyInfo property;
                        // Null names and names that are not answer properties of the calculator
                        // are skipped and never change the checksum.
                        if (name != null && answers.TryGetValue(name, out property))
                            values.Append(container.Key).Append('.').Append(name).Append('=')
                                  .Append(Convert.ToString((property.GetValue(calculator, null) as AnswerLightBase)?.GetAnswer(), CultureInfo.InvariantCulture)).Append(';');
                    }
                }
            }
            // A SHA-1 digest is 20 bytes, so the result is always 28 Base64 characters.
            using (SHA1 sha = SHA1.Create())
                return Convert.ToBase64String(sha.ComputeHash(Encoding.UTF8.GetBytes(values.ToString())));
        }

        /// <summary>
        /// The appraisal for "Appraisal", else what its property of the container's name (or plural) holds.
        /// </summary>
        private IEnumerable<ICalculator> GetChecksumCalculators(string container)
        {
            // Null, empty and "Appraisal" all mean the appraisal itself.
            if (string.IsNullOrEmpty(container) || container == "Appraisal")
                return new ICalculator[] { this };
            // The exact name is tried first, then the plural, so "UnitType" can find a "UnitTypes"
            // collection.
            PropertyInfo property = GetType().GetProperty(container) ?? GetType().GetProperty(container + "s");
            object value = property == null ? null : property.GetValue(this, null);
            if (value is ICalculator && !(value is IEnumerable))
                return new[] { (ICalculator)value };
            // Collections keep only their ICalculator items; anything else contributes nothing.
            return value is IEnumerable ? ((IEnumerable)value).OfType<ICalculator>().ToList() : Enumerable.Empty<ICalculator>();
        }
    }
}
