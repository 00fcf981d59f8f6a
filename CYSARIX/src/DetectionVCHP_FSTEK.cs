/*
 * Holds a static slot for a single shared detection model.
 */
namespace CYSARIX;

public class DetectionVCHP_FSTEK
{
    public static DetectionVCHP_FSTEKViewModel ViewModel;
}
