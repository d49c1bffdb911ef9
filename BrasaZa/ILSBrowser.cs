/*
 * Declares a disposable browser contract: URL or HTML navigation, script invocation, printing,
 * load state and document access.
 */
using System;

namespace BrasaZa
{
    public interface ILSBrowser : IDisposable
    {
        bool IsDocumentLoaded { get; set; }

        void NavigateTo(string source);
        void NavigateToString(string html);

        void InvokeScript(string scriptName);
        void Print();

        object Document { get; }
    }
}
