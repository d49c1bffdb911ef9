/*
 * Undo/redo record for a single answer change. It remembers the target answer, its old and new
 * values, who changed it and when. SetValues fills the record and builds its display fields,
 * ValueChange and TargetName. Perform writes the new value back into the target and Revert writes
 * the old one, each returning false instead of throwing.
 */
using System;
using System.Reflection;

namespace DRABETRO.BL.Core
{
    public class UndoRedoAction_Answer : ActionBase
    {
        public UndoRedoAction_Answer(ICalculator parent, PropertyInfo parentProperty, int propID)
            : base(parent, parentProperty, propID)
        {
            // Default property name, replaced in SetValues when the target has a ParentProperty.
            PropertyName.SetValue("Value", false);
        }

        [PropID(100000013)]
        public AnswerLight<AnswerLightBase> Target { get; set; }

        [PropID(100000007)]
        public AnswerLight<object> OldValue { get; internal set; }

        [PropID(100000008)]
        public AnswerLight<object> NewValue { get; internal set; }




        /// <summary>
        /// If the target supplies a format, it is spliced into both placeholders; doubled braces
        /// come through the first Format as single ones. With format "N2" the template becomes
        /// "From '{0:N2}' to '{1:N2}'", so 1.5 and 2 read "From '1.50' to '2.00'" in a culture that
        /// uses a dot as decimal point. Without a format the values use their plain ToString.
        /// </summary>
        [DependsOn(100000007)]
        [DependsOn(100000008)]
        public void UpdateValueChange()
        {
            String format = null;

            var ansLight = Target.GetValue();

            if (ansLight != null)
            {
                format = ansLight.GetFormat();
            }

            if (String.IsNullOrEmpty(format))
            {
                ValueChange.SetValue(String.Format("From '{0}' to '{1}'", OldValue.GetValue(), NewValue.GetValue()));
            }
            else
            {
                ValueChange.SetValue(String.Format(String.Format("From '{{0:{0}}}' to '{{1:{0}}}'", format), OldValue.GetValue(), NewValue.GetValue()));
            }
        }

        /// <summary>
        /// Chooses the display name in order: a TargetNameAttribute on the target's type or its
        /// ancestors, then the type name of the parent element, then the target's own text. With no
        /// target, TargetName is left as it was.
        /// </summary>
        [DependsOn(100000013)]
        public void UpdateTargetName()
        {
            AnswerLightBase ansLight = Target.GetValue();

            if (ansLight == null)
            {
                return;
            }

            var attrs = ansLight.GetType().GetCustomAttributes(typeof(TargetNameAttribute), true);
            if (attrs.Length == 0)
            {
                var parent = ansLight.ParentElement;
                if (parent != null)
                {
                    TargetName.SetValue(parent.GetType().Name);
                }
                else
                {
                    TargetName.SetValue(ansLight.ToString());
                }
            }
            else
            {
                TargetName.SetValue(((TargetNameAttribute)attrs[0]).Name);
            }
        }


        /// <summary>
        /// Values are stored with SetValue(..., false) and the two update methods are then called
        /// directly, so both display fields are rebuilt before the record is returned for chaining.
        /// </summary>
        public UndoRedoAction_Answer SetValues(AnswerLightBase target, object oldvalue, object newvalue, string user, DateTime ts)
        {
            setValues(user, ts);
            Target.SetValue(target, false);
            OldValue.SetValue(oldvalue, false);
            NewValue.SetValue(newvalue, false);
            if (target.ParentProperty != null)
            {
                PropertyName.SetValue(target.ParentProperty.Name, false);
            }

            UpdateValueChange();
            UpdateTargetName();

            return this;
        }

        /// <summary>
        /// Returns true only when a target exists and SetAnswer completes; any exception gives
        /// false.
        /// </summary>
        public override bool Perform()
        {
            try
            {
                AnswerLightBase mightyCast = Target.GetValue();
                object value = NewValue.GetValue();

                if (mightyCast != null)
                {
                    mightyCast.SetAnswer(value);
                    return true;
                }
                return  false;
            }
            catch (Exception)
            {
                return false;
            }
        }


        public override bool Revert()
        {
            try
            {
                AnswerLightBase mightyCast = Target.GetValue();
                object value = OldValue.GetValue();

                if (mightyCast != null)
                {
                    mightyCast.SetAnswer(value);
                    return true;
                }
                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Shows the target name, old value, user and formatted time, separated by vertical bars.
        /// </summary>
        public override string ToString()
        {
            return String.Format("{0} | {1} | {2} | {3}", TargetName.GetValue(), OldValue.GetValue(),User.GetValue(),TS.GetValue() );
        }

        public override void Dispose()
        {
            base.Dispose();
        }
    }
}
