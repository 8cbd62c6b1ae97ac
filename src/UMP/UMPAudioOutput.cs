/*
 * Audio output subclass for UMP whose lifecycle hooks are empty and whose data handler only logs.
 */
using UnityEngine;

namespace UMP
{
	public class UMPAudioOutput : AudioOutput
    {
        #region Unity event functions

        private void Awake()
        {

        }

        private void OnDestroy()
        {

        }

        /// <summary>
        /// Writes a debug message and nothing else; the samples and channels are not read.
        /// </summary>
        private void OnOutputData(float[] data, AudioChannels channels)
        {
            Debug.Log("Handle audio output data");
        }

        #endregion  /* Unity event functions */
    }
}
