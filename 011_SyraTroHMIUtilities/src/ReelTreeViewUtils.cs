using System.Collections.Generic;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SyraTro.Reel;

namespace SyraTro.HMI.Utilities
{
    /// <summary>
    /// Helpers for the reel tree view.
    /// </summary>
    public class ReelTreeViewUtils
    {
        /// <summary>
        /// Reads a non-public TreeView property by name; if the framework does not expose it, the
        /// lookup gives null and AllowMultiSelection does nothing.
        /// </summary>
        private static readonly PropertyInfo IsSelectionChangeActiveProperty = typeof(TreeView).GetProperty("IsSelectionChangeActive", BindingFlags.NonPublic | BindingFlags.Instance);

        /// <summary>
        /// Enables multi-selection mode for the <see cref="TreeView"/>.
        /// </summary>
        /// <param name="treeView">The tree.</param>
        public static void AllowMultiSelection(TreeView treeView)
        {
            // Captured by the handler, so its value carries over between selection changes.
            var isValidItem = true;

            // Exit if selection change active is not found.
            if (IsSelectionChangeActiveProperty == null) return;

            // Holds the selected items within the tree.
            var selectedItems = new List<TreeViewItem>();

            // Track the selected item.
            treeView.SelectedItemChanged += (sender, e) =>
            {
                var treeViewItem = treeView.SelectedItem as TreeViewItem;

                if (treeViewItem == null) return;

                if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
                {
                    // Only joints and zones may be added to the selection while Shift is down.
                    if (treeViewItem.Tag.GetType().Name == "Joint" || treeViewItem.Tag.GetType().Name == "Zone")
                    {
                        isValidItem = true;
                        // Saves the current flag so it can be put back once the whole set is
                        // re-selected.
                        var isChangeActive = IsSelectionChangeActiveProperty.GetValue(treeView, null);

                        // Suppress selection change notification, select and restore SelectionChange upon completion.
                        IsSelectionChangeActiveProperty.SetValue(treeView, true, null);
                        // Setting IsSelected on the earlier items would otherwise raise
                        // SelectedItemChanged again for each one, re-entering this handler.
                        selectedItems.ForEach(item => item.IsSelected = true);
                        IsSelectionChangeActiveProperty.SetValue(treeView, isChangeActive, null);
                    }
                    else
                        isValidItem = false;
                }
                else
                {
                    // Clear the previous items.
                    selectedItems.ForEach(item =>
                    {
                        // A plain click keeps only the clicked item selected and deselects every
                        // other item picked before.
                        item.IsSelected = item == treeViewItem;
                    });
                    selectedItems.Clear();
                    isValidItem = true;
                }

                if (isValidItem)
                {
                    // Clicking an already picked item with Shift down takes it out of the set, so
                    // Shift-click toggles.
                    if (!selectedItems.Contains(treeViewItem))
                    {
                        selectedItems.Add(treeViewItem);
                    }
                    else
                    {
                        treeViewItem.IsSelected = false;
                        selectedItems.Remove(treeViewItem);
                    }
                }
                else
                {
                    // An entry refused under Shift is deselected and the picked set is left as it
                    // was.
                    treeViewItem.IsSelected = false;
                }

                // Holds the handle to the selected items.
                treeView.Tag = selectedItems;
            };
        }
    }
}
