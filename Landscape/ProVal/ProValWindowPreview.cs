using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Interfaces;
using Landscape.Data;
using MibeTo;
using ProValLS.BusinessRules;
using SelleRia;

namespace Landscape.ProVal
{
    /// <summary>
    /// The read-only view of an appraisal, opened without locking it: its sections as the editor shows them, under
    /// an Edit button that raises BeginEditing (the plug-in then opens the appraisal for editing).
    /// </summary>
    public class ProValWindowPreview : ProValWindow
    {
        /// <summary>
        /// The appraisal given to Preview, kept so Restore can give back its read-only flag.
        /// </summary>
        private IEditableAppraisal _appraisal;
        private bool _wasReadOnly;

        public event EventHandler BeginEditing;

        public ProValWindowPreview()
        {
            var edit = new Button { Content = "Edit".LocalisedWithComment("Button"), HorizontalAlignment = HorizontalAlignment.Left, Margin = new Thickness(2) };
            edit.Click += (s, e) =>
            {
                // Restore runs before BeginEditing, so whoever opens the editor sees the
                // appraisal's own flag and not the one forced here.
                Restore();
                BeginEditing?.Invoke(this, EventArgs.Empty);
            };
            // Relies on ProValWindow's constructor having set a DockPanel as Content.
            var layout = (DockPanel)Content;
            DockPanel.SetDock(edit, Dock.Top);
            // Inserted first and docked at the top, so the button spans the full width above the
            // map and the sections.
            layout.Children.Insert(0, edit);
        }

        /// <summary>
        /// Loads the appraisal (or consolidation) read-only and shows its sections; nothing is written to the database.
        /// </summary>
        public void Preview(IEditableAppraisal appraisal)
        {
            _appraisal = appraisal;
            // Kept so that Edit and closing can put back the caller's read-only setting.
            _wasReadOnly = appraisal.OpenInReadOnlyMode;
            appraisal.OpenInReadOnlyMode = true;
            AppraisalId = appraisal.aID;

            IProVal proVal = appraisal.IsConsolidation
                ? LoadProValConsolidation(appraisal as Appraisal, Connection.Context.ConsolidatedAppraisals.Filter(ca => ca.caDestinationConsolidationID == appraisal.aID).ToList(), appraisal.aID)
                : LoadProValAppraisal(appraisal, appraisal.aID);
            ((cAppraisalSharedProperies)proVal).IsReadOnly.SetValue(true); // as EditAppraisal does for read-only: the preview saves nothing
            CurrentAppraisal = proVal;
            Appraisal = proVal as cBusinessAppraisal;
            // Sections are not loaded up front; each one loads when it is chosen in the map.
            ShowSections(proVal, false);
        }

        private void Restore()
        {
            if (_appraisal != null)
                _appraisal.OpenInReadOnlyMode = _wasReadOnly;
        }

        public override bool CloseTab(ICloseButton close)
        {
            // Nothing was locked or written, so unlike the editor's close there is no save,
            // snapshot deletion or unlock.
            Restore();
            DisposeSections();
            return true;
        }
    }
}
