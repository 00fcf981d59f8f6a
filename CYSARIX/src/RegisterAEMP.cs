/*
 * Exposes one static RegisterAEMPViewModel reference that any code can read or set.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using ParnasBaseControls;
using ParnasCharts;
using ParnasData;

namespace CYSARIX
{
    public class RegisterAEMP
    {
        public static RegisterAEMPViewModel ViewModel;
    }
}
