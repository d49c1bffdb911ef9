/*
 * Describes a disposable section that holds child Sections, a title, help text, expanded and
 * on-screen state, expansion with or without children, and a text Dump.
 */
using System;
using System.Collections.ObjectModel;

namespace ProValPlugin
{
    public interface ISection : IDisposable
    {
        void Show();

        void TestIsOnScreen();

        ObservableCollection<ISection> Sections { get; set; }

        bool? IsOnScreen { get; set; }

        bool IsExpanded { get; set; }

        string Title { get; }

        string Help { get; }

        string Dump();

        void Expand(bool expandChildren);

        void CleanUp();
    }
}
