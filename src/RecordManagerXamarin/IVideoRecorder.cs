using System;

namespace SelreBex.RecordManagerXamarin
{
    /// <summary>
    /// Recorder contract: call SetupRecording, then StartRecording, then Write calls, and end with
    /// FinishRecording or CancelRecording.
    /// </summary>
    public abstract class IVideoRecorder
    {
        protected volatile bool _IsRecording;

        /// <summary>
        /// Setups the recording.
        /// </summary>
        /// <returns><c>true</c>, if encoding was setuped, <c>false</c> otherwise.</returns>
        /// <param name="filename">Filename.</param>
        public abstract bool SetupRecording(String filename);

        /// <summary>
        /// Starts the recording.
        /// </summary>
        public abstract void StartRecording(long startTimestamp);

        /// <summary>
        /// Writes the video sample buffer.
        /// </summary>
        /// <returns><c>true</c>, if video sample buffer was written, <c>false</c> otherwise.</returns>
        /// <param name="sampleBuffer">Sample buffer.</param>
        /// <param name="timeStamp">Time stamp.</param>
        public abstract bool WriteVideoSampleBuffer(IntPtr sampleBuffer, long timeStamp);

        /// <summary>
        /// Writes the audio sample buffer.
        /// </summary>
        /// <returns><c>true</c>, if audio sample buffer was written, <c>false</c> otherwise.</returns>
        /// <param name="sampleBuffer">Sample buffer.</param>
        /// <param name="numSamples">Number samples.</param>
        public abstract bool WriteAudioSampleBuffer(object sampleBuffer, int numSamples);

        /// <summary>
        /// Cancels the recording.
        /// </summary>
        public abstract void CancelRecording();
        
        /// <summary>
        /// Finishes the recording.
        /// </summary>
        public abstract void FinishRecording(Action<bool> finishCallback);
    }
}
