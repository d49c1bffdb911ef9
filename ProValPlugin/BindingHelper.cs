/*
 * Builds WPF bindings from code for business-object properties and wires answer objects onto
 * cells. Every CreateBinding overload passes its arguments on to the six-argument version, filling
 * the rest with null. That version looks the property up by reflection and lengthens the path for
 * answer-typed properties so the binding reaches the wrapped value. SetFullBinding uses it to bind
 * one answer to a cell's visibility, format, compulsory, read-only and value properties, and
 * GetAnswer fetches such an answer by property name.
 */
using System.Windows;
using System.Windows.Data;

namespace ProValPlugin
{
    /// <summary>
    /// Helpers for creating bindings to business objects from code.
    /// </summary>
    public static class BindingHelper
    {
        /// <summary>
        /// Defaults to a one-way binding with no converter, converter parameter or null
        /// replacement.
        /// </summary>
        public static Binding CreateBinding(string propertyName, object source)
        {
            return CreateBinding(propertyName, source, BindingMode.OneWay, null, null, null);
        }

        public static Binding CreateBinding(string propertyName, object source, BindingMode mode)
        {
            return CreateBinding(propertyName, source, mode, null, null, null);
        }

        public static Binding CreateBinding(string propertyName, object source, BindingMode mode, object targetNullValue)
        {
            return CreateBinding(propertyName, source, mode, null, null, targetNullValue);
        }

        public static Binding CreateBinding(string propertyName, object source, BindingMode mode, IValueConverter converter)
        {
            return CreateBinding(propertyName, source, mode, converter, null, null);
        }

        public static Binding CreateBinding(string propertyName, object source, BindingMode mode, IValueConverter converter, object targetNullValue)
        {
            return CreateBinding(propertyName, source, mode, converter, null, targetNullValue);
        }

        public static Binding CreateBinding(string propertyName, object source, BindingMode mode, IValueConverter converter, object converterParameter, object targetNullValue)
        {
            // An empty name or a null source yields null rather than a binding.
            if (string.IsNullOrEmpty(propertyName) || source == null)
                return null;

            var binding = new Binding() { Source = source, Mode = mode };
            // Optional settings are assigned only when supplied, so otherwise the Binding keeps
            // its own defaults.
            if (converter != null)
                binding.Converter = converter;
            if (converterParameter != null)
                binding.ConverterParameter = converterParameter;
            if (targetNullValue != null)
                binding.TargetNullValue = targetNullValue;

            // The name must match a public property of the source's runtime type; if none is
            // found, null is returned instead of the half-built binding.
            var property = source.GetType().GetProperty(propertyName);
            if (property == null)
                return null;

            // Answers expose their value through nested properties
            var path = propertyName;
            // AnswerLightBase is tested first, so a type that passes both checks gets the deeper
            // path. For example, a property "Rent" of an AnswerLightBase-derived type binds to
            // "Rent.Value.Value", an IBindable one to "Rent.Value", and anything else to "Rent".
            if (typeof(DRABETRO.BL.Core.AnswerLightBase).IsAssignableFrom(property.PropertyType))
                path += ".Value.Value";
            else if (typeof(DRABETRO.BL.Core.IBindable).IsAssignableFrom(property.PropertyType))
                path += ".Value";

            binding.Path = new PropertyPath(path);
            return binding;
        }

        public static void SetFullBinding(this MibeTo.Cell cell, DRABETRO.BL.Core.AnswerBase answer, bool forceReadOnly)
        {
            if (answer == null)
                return;

            cell.Answer = answer;
            cell.SetBinding(UIElement.VisibilityProperty, CreateBinding("IsVisible", answer, BindingMode.OneWay, new MibeTo.Converters.BoolToVisibilityConverter()));
            cell.SetBinding(MibeTo.Cell.FormatProperty, CreateBinding("Format", answer));
            // A forced read-only cell gets fixed local values instead of bindings, so the answer's
            // own IsReadOnly and IsCompulsory are ignored.
            if (forceReadOnly)
            {
                cell.IsReadOnly = true;
                cell.IsCompulsory = false;
            }
            else
            {
                cell.SetBinding(MibeTo.Cell.IsCompulsoryProperty, CreateBinding("IsCompulsory", answer));
                cell.SetBinding(MibeTo.Cell.IsReadOnlyProperty, CreateBinding("IsReadOnly", answer));
            }
            cell.SetBinding(MibeTo.Cell.ValueProperty, CreateBinding("Value", answer, BindingMode.TwoWay));
            // The answer must also be an AnswerLightBase, or this cast throws; its question's ID
            // becomes the cell's automation ID.
            cell.SetAutomationID(string.Format("{0}", ((DRABETRO.BL.Core.AnswerLightBase)answer).__Question.GetID()));
        }

        public static DRABETRO.BL.Core.AnswerBase GetAnswer(string propertyName, object source)
        {
            // The source must not be null. The result is null when the property is missing or its
            // value is not an AnswerBase.
            var property = source.GetType().GetProperty(propertyName);
            if (property == null)
                return null;

            return property.GetValue(source) as DRABETRO.BL.Core.AnswerBase;
        }
    }
}
