/*
 * Holds a static reference to the research view model.
 */
using ParnasCharts;

namespace CYSARIX
{
    public class ResearchVCHP_FSTEK
    {
        public static ResearchVCHP_FSTEKViewModel ViewModel;
    }
}
