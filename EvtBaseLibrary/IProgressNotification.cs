/*
 * Receives a stage label plus two settable integer progress positions.
 */
namespace EvtBaseLibrary
{
    public interface IProgressNotification
    {
        void WriteStage(string stage);

        int StagePosition { get; set; }

        int CurrentTotalPercent { get; set; }
    }
}
