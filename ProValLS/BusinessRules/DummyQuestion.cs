/*
 * Supplies an IQuestion that carries only a question text, given to the constructor. Only
 * aqQuestion, LocalisedQuestion, the aqAnswerType getter, the constructor and ToString do any
 * work. Every other member shown throws NotImplementedException, so the object may only go where
 * just the question text and the answer type byte are read.
 */
using System;
using Interfaces;
using DRABETRO.BL.Core;

namespace ProValLS.BusinessRules
{
    // Dummy question to allow definition for repeat dropdown
    public class DummyQuestion : IQuestion
    {
        /// <summary>
        /// Backing store for aqQuestion. The constructor fills it through that property's setter,
        /// so the text is null if null is passed in.
        /// </summary>
        private string _aqQuestion;
        public DummyQuestion(string display)
        {
            this.aqQuestion = display;
        }

        /// <summary>
        /// This getter and setter throw on any access, as do all of the formula delegate and hash
        /// pairs that follow. Formula evaluation must therefore never be given this object.
        /// </summary>
        public System.Delegate _formula_delegate
        {
            get
            {
                throw new NotImplementedException();
            }

            set
            {
                throw new NotImplementedException();
            }
        }

        public int _formula_hash
        {
            get
            {
                throw new NotImplementedException();
            }

            set
            {
                throw new NotImplementedException();
            }
        }

        public Delegate _format_formula_delegate
        {
            get
            {
                throw new NotImplementedException();
            }

            set
            {
                throw new NotImplementedException();
            }
        }


        public int _format_formula_hash
        {
            get
            {
                throw new NotImplementedException();
            }

            set
            {
                throw new NotImplementedException();
            }
        }

        public Delegate _readonly_formula_delegate
        {
            get
            {
                throw new NotImplementedException();
            }

            set
            {
                throw new NotImplementedException();
            }
        }

        public int _readonly_formula_hash
        {
            get
            {
                throw new NotImplementedException();
            }

            set
            {
                throw new NotImplementedException();
            }
        }

        public Delegate _visibility_formula_delegate
        {
            get
            {
                throw new NotImplementedException();
            }

            set
            {
                throw new NotImplementedException();
            }
        }

        public int _visibility_formula_hash
        {
            get
            {
                throw new NotImplementedException();
            }

            set
            {
                throw new NotImplementedException();
            }
        }

        public Delegate _compulsory_formula_delegate
        {
            get
            {
                throw new NotImplementedException();
            }

            set
            {
                throw new NotImplementedException();
            }
        }

        public int _compulsory_formula_hash
        {
            get
            {
                throw new NotImplementedException();
            }

            set
            {
                throw new NotImplementedException();
            }
        }

        public Delegate _validation_formula_delegate
        {
            get
            {
                throw new NotImplementedException();
            }

            set
            {
                throw new NotImplementedException();
            }
        }

        public int _validation_formula_hash
        {
            get
            {
                throw new NotImplementedException();
            }

            set
            {
                throw new NotImplementedException();
            }
        }

        /// <summary>
        /// From here on, the validation, read-only, visibility, protection and answer-required
        /// members throw on both get and set.
        /// </summary>
        public bool aqEnableValidation
        {
            get
            {
                throw new NotImplementedException();
            }

            set
            {
                throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Format and LocalisedValidation have only getters here, and both throw when read.
        /// </summary>
        public string Format
        {
            get
            {
                throw new NotImplementedException();
            }
        }

        public string aqReadOnlyFormula
        {
            get
            {
                throw new NotImplementedException();
            }

            set
            {
                throw new NotImplementedException();
            }
        }

        public string aqVisibilityFormula
        {
            get
            {
                throw new NotImplementedException();
            }

            set
            {
                throw new NotImplementedException();
            }
        }

        public string aqAnswerRequiredFormula
        {
            get
            {
                throw new NotImplementedException();
            }

            set
            {
                throw new NotImplementedException();
            }
        }

        public bool aqProtected
        {
            get
            {
                throw new NotImplementedException();
            }

            set
            {
                throw new NotImplementedException();
            }
        }

        public string aqValidationFormula
        {
            get
            {
                throw new NotImplementedException();
            }

            set
            {
                throw new NotImplementedException();
            }
        }

        public string LocalisedValidation
        {
            get
            {
                throw new NotImplementedException();
            }
        }

        /// <summary>
        /// aqFqName throws, as do FqNameProperty and FqNameHeader, so no fully qualified name can
        /// be read from this object.
        /// </summary>
        public string aqFqName
        {
            get
            {
                throw new NotImplementedException();
            }

            set
            {
                throw new NotImplementedException();
            }
        }

        /// <summary>
        /// This is the only read-write property that works. Changing it later changes what
        /// LocalisedQuestion and ToString return, because both read it on each call.
        /// </summary>
        public string aqQuestion
        {
            get
            {
                return _aqQuestion;
            }

            set
            {
                _aqQuestion = value;
            }
        }

        /// <summary>
        /// Returns aqQuestion unchanged, with no localisation step.
        /// </summary>
        public string LocalisedQuestion
        {
            get
            {
                return aqQuestion;
            }
        }

        public string LocalisedHelp
        {
            get
            {
                throw new NotImplementedException();
            }
        }

        /// <summary>
        /// The getter always returns 1 and the setter throws, so this nullable byte is never null
        /// here.
        /// </summary>
        public byte? aqAnswerType
        {
            get
            {
                return (byte)1;
            }

            set
            {
                throw new NotImplementedException();
            }
        }

        public string FqNameProperty
        {
            get
            {
                throw new NotImplementedException();
            }
        }

        public string FqNameHeader
        {
            get
            {
                throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Unlike aqAnswerType, the enum-typed AnswerType throws on both get and set, so readers
        /// must use the byte form on this class.
        /// </summary>
        public Interfaces.AnswerType AnswerType
        {
            get
            {
                throw new NotImplementedException();
            }

            set
            {
                throw new NotImplementedException();
            }
        }

        /// <summary>
        /// getComboItems, GetID and IsValidationEnabled all throw; in particular, no Guid can be
        /// read to identify this object.
        /// </summary>
        public object getComboItems(object itemsSource)
        {
            throw new NotImplementedException();
        }

        public Guid GetID()
        {
            throw new NotImplementedException();
        }

        public bool IsValidationEnabled()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Returns the question text, which is null if the constructor received null.
        /// </summary>
        public override string ToString()
        {
            return aqQuestion;
        }
    }
}
