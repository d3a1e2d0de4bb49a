/*
 * Drives the native funzay renderer from Unity: Start initialises it at screen size and then draws
 * it at the end of every frame. OnGUI forwards the first touch, pause and resume send a state
 * code, and OnDestroy tears the renderer down.
 */
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using UnityEngine;

namespace PelraRel
{
    /// <summary>
    /// Funzay gl.
    /// </summary>
    public class FunzayGL : MonoBehaviour
    {
		#region  GL Plugin
		const string FUNZAY_NATIVE_MODULE = "funzay";
		
		bool inTouch = false;
		#endregion

        private void OnDestroy()
        {
            FzDirector_destroy();
        }

        private void OnPauseGame()
        {
            FzDirector_state(1);
        }

        private void OnResumeGame()
        {
            FzDirector_state(0);
        }
		
		IEnumerator Start()
		{
			FzDirector_init(Screen.width, Screen.height);
            while (true)
			{
				yield return new WaitForEndOfFrame();
                FzDirector_draw();
            }
        }
		
		/// <summary>
		/// Called for rendering and handling GUI events.
        /// </summary>
        private void OnGUI()
        {
			// Phases map to 0 for Began, 1 for Moved, 2 for Ended and 3 for Canceled; any other
			// phase, such as Stationary, is not forwarded.
			if (Event.current.isMouse && Input.touchCount > 0)
			{
				var touch = Input.GetTouch(0);
				var phase = -1;
				switch(touch.phase)
				{
					case TouchPhase.Began:
						phase = 0;
						inTouch = true;
						break;
					
					case TouchPhase.Moved:
						phase = 1;
						break;
						
					case TouchPhase.Ended:
						phase = 2;
						break;
						
					case TouchPhase.Canceled:
						phase = 3;
						break;
					
					default:
						return;
				}
				// Touches are forwarded only after a Began; a native result of 0 stops forwarding
				// until the next Began.
				if (inTouch)
				{
					// Y is flipped to a top-left origin, e.g. y 100 on a 1920-pixel-high screen is
					// sent as 1820.
					int result =  FzDirector_touch(phase, touch.position.x, Screen.height - touch.position.y);
					if (result == 0) 
					{
						inTouch = false;
					}
				}
			}
        }

		private bool isInTouch()
		{
			return inTouch;
		}
		
		[DllImport (FUNZAY_NATIVE_MODULE)]
		private static extern void FzDirector_init(int width, int height);
		
		[DllImport (FUNZAY_NATIVE_MODULE)]
		private static extern void FzDirector_draw();
		
		[DllImport (FUNZAY_NATIVE_MODULE)]
		private static extern int FzDirector_touch(int touchEvent, float x, float y);
		
		[DllImport (FUNZAY_NATIVE_MODULE)]
		private static extern int FzDirector_state(int state);
		
		[DllImport (FUNZAY_NATIVE_MODULE)]
		private static extern void FzDirector_destroy();
	}
}
