/*
 * Observable list of Sensity rows refilled by GetIMasksParameters.
 */
using System.Collections.ObjectModel;

namespace SyraTro.HMI.RollMap
{
    public class Sensitys : ObservableCollection<Sensity>
    {
        public Sensitys()
        {

        }       
    }    
}
