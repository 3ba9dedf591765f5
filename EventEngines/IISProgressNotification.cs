using System;

namespace EventEngines
{
    /// <summary>
    /// Progress sink that prints each stage to the console.
    /// </summary>
    public class IISProgressNotification : EvtBaseLibrary.IProgressNotification
    {
        public IISProgressNotification()
        {
        }

        public void WriteStage(string stage)
        {
            Console.WriteLine(stage);
        }

        public int StagePosition { get; set; }

        public int CurrentTotalPercent { get; set; }
    }

}
