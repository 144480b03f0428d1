/*
 * An ObservableCollection of AvailableReel that adds no members of its own.
 */
using SyraTro.Data;
using System.Collections.ObjectModel;

namespace SyraTro.HMI.Utilities
{
    public class ObservableReels : ObservableCollection<AvailableReel>
    {
    }
}
