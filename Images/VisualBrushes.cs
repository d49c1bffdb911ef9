/*
 * Builds and caches the brushes that paint the program's icons. getVisual maps an ImageTypes value
 * plus a selected flag to a VisualBrush that wraps a newly created icon control, and CreateBorder
 * puts that brush as the background of a fixed-size Border. Two static dictionaries, one per
 * selection state, keep each brush once it is created. For a given type and state, the first call
 * pays for building the control and later calls return that same brush instance. Tinted icons take
 * their colours from the application's resource dictionary, read on each cache miss, while
 * deleted-state icons use fixed gray shades.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Images
{
    /// <summary>
    /// Has only static members, and once the caches fill they stay for the rest of the process.
    /// </summary>
    public class VisualBrushes
    {
        /// <summary>
        /// Brushes returned when selected is false, keyed by icon type. It stays null until the
        /// first getVisual call creates it.
        /// </summary>
        private static Dictionary<ImageTypes, VisualBrush> VBrushes;

        /// <summary>
        /// Counterpart of VBrushes for selected == true. Keeping the two apart lets one type hold a
        /// differently tinted brush for each state, e.g. Folder maps to one brush here and to
        /// another in VBrushes.
        /// </summary>
        private static Dictionary<ImageTypes, VisualBrush> VBrushesSelected;

        /// <summary>
        /// Returns the cached brush for the pair (type, selected), or builds, caches and returns
        /// one on the first request. Every caller gets the same brush instance for a given pair, so
        /// anything that alters the brush or its visual changes it wherever it is shown. Unknown
        /// types return null and are not cached. Nothing here locks the dictionaries, so calls
        /// belong on the thread that owns the WPF visuals they create.
        /// </summary>
        public static VisualBrush getVisual(ImageTypes type, bool selected)
        {
            // The dictionaries are created on first use rather than in initialisers, and both are
            // checked on every call so that either is ready before the lookups below.
            if (VBrushes == null)
            {
                VBrushes = new Dictionary<ImageTypes, VisualBrush>();
            }

            if (VBrushesSelected == null)
            {
                VBrushesSelected = new Dictionary<ImageTypes, VisualBrush>();
            }

            // Cache hit for the unselected state. A selected request for the same type falls
            // through to the second dictionary instead.
            if (VBrushes.ContainsKey(type) && !selected)
            {
                return VBrushes[type];
            }

            // Cache hit for the selected state. Both hits return early, so each Add below only
            // runs for a key not yet present, and Dictionary.Add never sees a duplicate while
            // calls stay on one thread.
            if (VBrushesSelected.ContainsKey(type) & selected)
            {
                return VBrushesSelected[type];
            }

            // Both colours are fetched on every miss, even for types that ignore them. The as cast
            // gives null when the resource is absent or is not a SolidColorBrush, and the icon
            // then gets a null Colour. Application.Current must exist, so this only works inside a
            // running WPF application.
            var selectedFolderColour = Application.Current.Resources["Folder_SelectedForeground"] as SolidColorBrush;
            var deselectedFolderColour = Application.Current.Resources["Folder_DeselectedForeground"] as SolidColorBrush;

            // Each case follows one pattern. It creates the icon control, tints it for the
            // requested state where it has a Colour, wraps it in a brush, stores it in the
            // dictionary that matches selected, and returns it.
            switch (type)
            {
                case ImageTypes.Folder:
                    // Example: getVisual(Folder, true) misses both caches, builds a FolderNormal
                    // tinted with Folder_SelectedForeground, stores it in VBrushesSelected and
                    // returns it. A later getVisual(Folder, false) still misses and builds a
                    // second FolderNormal with Folder_DeselectedForeground for VBrushes.
                    var folderBrush = CreateVisualBrush(new FolderNormal { Colour = (selected) ? selectedFolderColour : deselectedFolderColour });

                    // The selected flag picks the same dictionary that the early lookups consult
                    // for that flag, so the call that built a brush can find it again.
                    if (selected)
                    {
                        VBrushesSelected.Add(type, folderBrush);
                    }
                    else
                    {
                        VBrushes.Add(type, folderBrush);
                    }

                    // The brush is returned after it is cached, so the caller and the dictionary
                    // hold the same instance.
                    return folderBrush;
                case ImageTypes.FolderLocked:
                    // The locked and linked variants use the same two resource colours as the
                    // plain folder; only the control type differs.
                    var folderLockedBrush = CreateVisualBrush(new FolderLocked { Colour = (selected) ? selectedFolderColour : deselectedFolderColour });

                    if (selected)
                    {
                        VBrushesSelected.Add(type, folderLockedBrush);
                    }
                    else
                    {
                        VBrushes.Add(type, folderLockedBrush);
                    }

                    return folderLockedBrush;
                case ImageTypes.FolderLinked:
                    var folderLinkedBrush = CreateVisualBrush(new FolderLinked { Colour = (selected) ? selectedFolderColour : deselectedFolderColour });

                    if (selected)
                    {
                        VBrushesSelected.Add(type, folderLinkedBrush);
                    }
                    else
                    {
                        VBrushes.Add(type, folderLinkedBrush);
                    }

                    return folderLinkedBrush;
                case ImageTypes.FolderDeleted:
                    // Deleted icons ignore the resource colours. They use the fixed brushes
                    // LightGray when selected and Gray otherwise, so changes to the folder colour
                    // resources do not reach them.
                    var folderDeletedBrush = CreateVisualBrush(new FolderDeleted { Colour = selected ? Brushes.LightGray : Brushes.Gray });

                    if (selected)
                    {
                        VBrushesSelected.Add(type, folderDeletedBrush);
                    }
                    else
                    {
                        VBrushes.Add(type, folderDeletedBrush);
                    }

                    return folderDeletedBrush;
                case ImageTypes.Appraisal:
                    // The appraisal, appraisal template, unit and unit template groups each repeat
                    // the folder's set of four. Normal, locked and linked take the resource
                    // colours, and deleted takes the fixed grays.
                    var appraisalBrush = CreateVisualBrush(new AppraisalNormal { Colour = (selected) ? selectedFolderColour : deselectedFolderColour });

                    if (selected)
                    {
                        VBrushesSelected.Add(type, appraisalBrush);
                    }
                    else
                    {
                        VBrushes.Add(type, appraisalBrush);
                    }

                    return appraisalBrush;
                case ImageTypes.AppraisalLocked:
                    var appraisalLockedBrush = CreateVisualBrush(new AppraisalLocked { Colour = (selected) ? selectedFolderColour : deselectedFolderColour });

                    if (selected)
                    {
                        VBrushesSelected.Add(type, appraisalLockedBrush);
                    }
                    else
                    {
                        VBrushes.Add(type, appraisalLockedBrush);
                    }

                    return appraisalLockedBrush;
                case ImageTypes.AppraisalLinked:
                    var appraisalLinkedBrush = CreateVisualBrush(new AppraisalLinked { Colour = (selected) ? selectedFolderColour : deselectedFolderColour });

                    if (selected)
                    {
                        VBrushesSelected.Add(type, appraisalLinkedBrush);
                    }
                    else
                    {
                        VBrushes.Add(type, appraisalLinkedBrush);
                    }

                    return appraisalLinkedBrush;
                case ImageTypes.AppraisalDeleted:
                    var appraisalDeletedBrush = CreateVisualBrush(new AppraisalDeleted { Colour = selected ? Brushes.LightGray : Brushes.Gray });

                    if (selected)
                    {
                        VBrushesSelected.Add(type, appraisalDeletedBrush);
                    }
                    else
                    {
                        VBrushes.Add(type, appraisalDeletedBrush);
                    }

                    return appraisalDeletedBrush;
                case ImageTypes.AppraisalTemplate:
                    var templateBrush = CreateVisualBrush(new AppraisalTemplateNormal { Colour = (selected) ? selectedFolderColour : deselectedFolderColour });

                    if (selected)
                    {
                        VBrushesSelected.Add(type, templateBrush);
                    }
                    else
                    {
                        VBrushes.Add(type, templateBrush);
                    }

                    return templateBrush;
                case ImageTypes.AppraisalTemplateLocked:
                    var templateLockedBrush = CreateVisualBrush(new AppraisalTemplateLocked { Colour = (selected) ? selectedFolderColour : deselectedFolderColour });

                    if (selected)
                    {
                        VBrushesSelected.Add(type, templateLockedBrush);
                    }
                    else
                    {
                        VBrushes.Add(type, templateLockedBrush);
                    }

                    return templateLockedBrush;
                case ImageTypes.AppraisalTemplateLinked:
                    var templateLinkedBrush = CreateVisualBrush(new AppraisalTemplateLinked { Colour = (selected) ? selectedFolderColour : deselectedFolderColour });

                    if (selected)
                    {
                        VBrushesSelected.Add(type, templateLinkedBrush);
                    }
                    else
                    {
                        VBrushes.Add(type, templateLinkedBrush);
                    }

                    return templateLinkedBrush;
                case ImageTypes.AppraisalTemplateDeleted:
                    var templateDeletedBrush = CreateVisualBrush(new AppraisalTemplateDeleted { Colour = selected ? Brushes.LightGray : Brushes.Gray });

                    if (selected)
                    {
                        VBrushesSelected.Add(type, templateDeletedBrush);
                    }
                    else
                    {
                        VBrushes.Add(type, templateDeletedBrush);
                    }

                    return templateDeletedBrush;
                case ImageTypes.Unit:
                    var unitBrush = CreateVisualBrush(new UnitNormal { Colour = (selected) ? selectedFolderColour : deselectedFolderColour });

                    if (selected)
                    {
                        VBrushesSelected.Add(type, unitBrush);
                    }
                    else
                    {
                        VBrushes.Add(type, unitBrush);
                    }

                    return unitBrush;
                case ImageTypes.UnitLocked:
                    var unitLockedBrush = CreateVisualBrush(new UnitLocked { Colour = (selected) ? selectedFolderColour : deselectedFolderColour });

                    if (selected)
                    {
                        VBrushesSelected.Add(type, unitLockedBrush);
                    }
                    else
                    {
                        VBrushes.Add(type, unitLockedBrush);
                    }

                    return unitLockedBrush;
                case ImageTypes.UnitLinked:
                    var unitLinkedBrush = CreateVisualBrush(new UnitLinked { Colour = (selected) ? selectedFolderColour : deselectedFolderColour });

                    if (selected)
                    {
                        VBrushesSelected.Add(type, unitLinkedBrush);
                    }
                    else
                    {
                        VBrushes.Add(type, unitLinkedBrush);
                    }

                    return unitLinkedBrush;
                case ImageTypes.UnitDeleted:
                    var unitDeletedBrush = CreateVisualBrush(new UnitDeleted { Colour = selected ? Brushes.LightGray : Brushes.Gray });

                    if (selected)
                    {
                        VBrushesSelected.Add(type, unitDeletedBrush);
                    }
                    else
                    {
                        VBrushes.Add(type, unitDeletedBrush);
                    }

                    return unitDeletedBrush;
                case ImageTypes.UnitTemplate:
                    var unitTemplateBrush = CreateVisualBrush(new UnitTemplateNormal { Colour = (selected) ? selectedFolderColour : deselectedFolderColour });

                    if (selected)
                    {
                        VBrushesSelected.Add(type, unitTemplateBrush);
                    }
                    else
                    {
                        VBrushes.Add(type, unitTemplateBrush);
                    }

                    return unitTemplateBrush;
                case ImageTypes.UnitTemplateLocked:
                    var unitTemplateLockedBrush = CreateVisualBrush(new UnitTemplateLocked { Colour = (selected) ? selectedFolderColour : deselectedFolderColour });

                    if (selected)
                    {
                        VBrushesSelected.Add(type, unitTemplateLockedBrush);
                    }
                    else
                    {
                        VBrushes.Add(type, unitTemplateLockedBrush);
                    }

                    return unitTemplateLockedBrush;
                case ImageTypes.UnitTemplateLinked:
                    var unitTemplateLinkedBrush = CreateVisualBrush(new UnitTemplateLinked { Colour = (selected) ? selectedFolderColour : deselectedFolderColour });

                    if (selected)
                    {
                        VBrushesSelected.Add(type, unitTemplateLinkedBrush);
                    }
                    else
                    {
                        VBrushes.Add(type, unitTemplateLinkedBrush);
                    }

                    return unitTemplateLinkedBrush;
                case ImageTypes.UnitTemplateDeleted:
                    var unitTemplateDeletedBrush = CreateVisualBrush(new UnitTemplateDeleted { Colour = selected ? Brushes.LightGray : Brushes.Gray });

                    if (selected)
                    {
                        VBrushesSelected.Add(type, unitTemplateDeletedBrush);
                    }
                    else
                    {
                        VBrushes.Add(type, unitTemplateDeletedBrush);
                    }

                    return unitTemplateDeletedBrush;
                case ImageTypes.Consolidation:
                    // Unlike the other tinted icons, the unselected consolidation icon is painted
                    // with the fixed Black brush rather than Folder_DeselectedForeground. Its
                    // locked, linked and deleted variants follow the usual rules.
                    var consolidationBrush = CreateVisualBrush(new ConsolidationNormal { Colour = (selected) ? selectedFolderColour : Brushes.Black });

                    if (selected)
                    {
                        VBrushesSelected.Add(type, consolidationBrush);
                    }
                    else
                    {
                        VBrushes.Add(type, consolidationBrush);
                    }

                    return consolidationBrush;
                case ImageTypes.ConsolidationLocked:
                    var consolidationLockedBrush = CreateVisualBrush(new ConsolidationLocked { Colour = (selected) ? selectedFolderColour : deselectedFolderColour });

                    if (selected)
                    {
                        VBrushesSelected.Add(type, consolidationLockedBrush);
                    }
                    else
                    {
                        VBrushes.Add(type, consolidationLockedBrush);
                    }

                    return consolidationLockedBrush;
                case ImageTypes.ConsolidationLinked:
                    var consolidationLinkedBrush = CreateVisualBrush(new ConsolidationLinked { Colour = (selected) ? selectedFolderColour : deselectedFolderColour });

                    if (selected)
                    {
                        VBrushesSelected.Add(type, consolidationLinkedBrush);
                    }
                    else
                    {
                        VBrushes.Add(type, consolidationLinkedBrush);
                    }

                    return consolidationLinkedBrush;
                case ImageTypes.ConsolidationDeleted:
                    var consolidationDeletedBrush = CreateVisualBrush(new ConsolidationDeleted { Colour = selected ? Brushes.LightGray : Brushes.Gray });

                    if (selected)
                    {
                        VBrushesSelected.Add(type, consolidationDeletedBrush);
                    }
                    else
                    {
                        VBrushes.Add(type, consolidationDeletedBrush);
                    }

                    return consolidationDeletedBrush;
                case ImageTypes.Recent:
                    // Recent and Trash reuse the folder colours. Trash draws a DeletedFolder
                    // control, not the FolderDeleted one used for the deleted folder state.
                    var recentBrush = CreateVisualBrush(new RecentFolder { Colour = (selected) ? selectedFolderColour : deselectedFolderColour });

                    if (selected)
                    {
                        VBrushesSelected.Add(type, recentBrush);
                    }
                    else
                    {
                        VBrushes.Add(type, recentBrush);
                    }

                    return recentBrush;
                case ImageTypes.Trash:
                    var trashBrush = CreateVisualBrush(new DeletedFolder { Colour = (selected) ? selectedFolderColour : deselectedFolderColour });

                    if (selected)
                    {
                        VBrushesSelected.Add(type, trashBrush);
                    }
                    else
                    {
                        VBrushes.Add(type, trashBrush);
                    }

                    return trashBrush;
                case ImageTypes.Redo:
                    // From here the action icons (Redo, Undo, Add, Delete, Edit, Tick,
                    // WarningImage, UpImage, DownImage) take no Colour. Their selected and
                    // unselected brushes look alike, yet they are still two separate instances
                    // held in two caches.
                    var redoBrush = CreateVisualBrush(new Redo());

                    if (selected)
                    {
                        VBrushesSelected.Add(type, redoBrush);
                    }
                    else
                    {
                        VBrushes.Add(type, redoBrush);
                    }

                    return redoBrush;
                case ImageTypes.Undo:
                    var undoBrush = CreateVisualBrush(new Undo());

                    if (selected)
                    {
                        VBrushesSelected.Add(type, undoBrush);
                    }
                    else
                    {
                        VBrushes.Add(type, undoBrush);
                    }

                    return undoBrush;
                case ImageTypes.Add:
                    var addBrush = CreateVisualBrush(new Add());

                    if (selected)
                    {
                        VBrushesSelected.Add(type, addBrush);
                    }
                    else
                    {
                        VBrushes.Add(type, addBrush);
                    }

                    return addBrush;
                case ImageTypes.Delete:
                    var deleteBrush = CreateVisualBrush(new Delete());

                    if (selected)
                    {
                        VBrushesSelected.Add(type, deleteBrush);
                    }
                    else
                    {
                        VBrushes.Add(type, deleteBrush);
                    }

                    return deleteBrush;
                case ImageTypes.Edit:
                    // Builds the brush with the VisualBrush constructor directly.
                    // CreateVisualBrush does the same thing, so the result matches the other
                    // cases.
                    var editBrush = new VisualBrush(new Edit());

                    if (selected)
                    {
                        VBrushesSelected.Add(type, editBrush);
                    }
                    else
                    {
                        VBrushes.Add(type, editBrush);
                    }

                    return editBrush;
                case ImageTypes.Tick:
                    var tickBrush = CreateVisualBrush(new Tick());

                    if (selected)
                    {
                        VBrushesSelected.Add(type, tickBrush);
                    }
                    else
                    {
                        VBrushes.Add(type, tickBrush);
                    }

                    return tickBrush;
                case ImageTypes.WarningImage:
                    var warningBrush = CreateVisualBrush(new WarningImage());

                    if (selected)
                    {
                        VBrushesSelected.Add(type, warningBrush);
                    }
                    else
                    {
                        VBrushes.Add(type, warningBrush);
                    }

                    return warningBrush;
                case ImageTypes.Locked:
                    // The LockedState and LinkedState controls get the same selected or deselected
                    // colour as the folder icons.
                    var lockedBrush = CreateVisualBrush(new LockedState { Colour = (selected) ? selectedFolderColour : deselectedFolderColour });

                    if (selected)
                    {
                        VBrushesSelected.Add(type, lockedBrush);
                    }
                    else
                    {
                        VBrushes.Add(type, lockedBrush);
                    }

                    return lockedBrush;
                case ImageTypes.Linked:
                    var linkedBrush = CreateVisualBrush(new LinkedState { Colour = (selected) ? selectedFolderColour : deselectedFolderColour });

                    if (selected)
                    {
                        VBrushesSelected.Add(type, linkedBrush);
                    }
                    else
                    {
                        VBrushes.Add(type, linkedBrush);
                    }

                    return linkedBrush;
                case ImageTypes.UpImage:
                    // The up and down arrows finish the uncoloured group, and like the others they
                    // are cached once per selection state.
                    var upBrush = CreateVisualBrush(new UpImage());

                    if (selected)
                    {
                        VBrushesSelected.Add(type, upBrush);
                    }
                    else
                    {
                        VBrushes.Add(type, upBrush);
                    }

                    return upBrush;
                case ImageTypes.DownImage:
                    var downBrush = CreateVisualBrush(new DownImage());

                    if (selected)
                    {
                        VBrushesSelected.Add(type, downBrush);
                    }
                    else
                    {
                        VBrushes.Add(type, downBrush);
                    }

                    return downBrush;
                // Any other ImageTypes value yields null without touching either cache, so each
                // repeated request for it returns null again.
                default:
                    return null;
            }
        }

        /// <summary>
        /// Wraps any UserControl as the brush's Visual. The control itself is used, so later
        /// changes to its properties show through the brush wherever it is painted.
        /// </summary>
        public static VisualBrush CreateVisualBrush(UserControl visual)
        {
            return new VisualBrush(visual);
        }

        /// <summary>
        /// Gives callers a ready-made element by fetching the shared brush and painting it onto a
        /// new Border. Each call returns a new Border, but borders for the same type and state
        /// share one brush.
        /// </summary>
        public static Border CreateBorder(ImageTypes type, bool selected = false)
        {
            // This is null for an unhandled type, which leaves the Border with no background.
            var visualBrush = getVisual(type, selected);

            // The size is fixed at 100 by 100. The brush's default Fill stretch scales the icon to
            // that box, and callers may reset Width and Height afterwards.
            return new Border
            {
                Background = visualBrush,
                Width = 100,
                Height = 100
            };
        }
    }
}
