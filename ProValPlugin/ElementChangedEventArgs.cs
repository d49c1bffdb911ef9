/*
 * Event data that carries either a title with help text or a single combo object, depending on
 * which constructor built it.
 */
using System;

namespace ProValPlugin
{
    public class ElementChangedEventArgs : EventArgs
    {
        private object _Combo;

        private string _Title;
        private string _HelpText;

        public ElementChangedEventArgs(string title, string helpText)
        {
            _Title = title;
            _HelpText = helpText;
        }

        /// <summary>
        /// Only Combo is set here, so Title and HelpText stay null; the title constructor likewise
        /// leaves Combo null.
        /// </summary>
        public ElementChangedEventArgs(object combo)
        {
            _Combo = combo;
        }

        public virtual object Combo
        {
            get { return _Combo; }
        }

        public virtual string Title
        {
            get { return _Title; }
        }

        public virtual string HelpText
        {
            get { return _HelpText; }
        }
    }
}
