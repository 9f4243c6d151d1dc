/*
 * Canvas scaler that calls OnHandleScaleCallBack after the next scale-with-screen-size pass and
 * then clears it, so each assignment fires only once.
 */
using UnityEngine.UI;

namespace UnityEngine.UI
{
    public class CustomCanvasScaler : CanvasScaler
    {
        public Callback<CustomCanvasScaler> OnHandleScaleCallBack;
        protected override void HandleScaleWithScreenSize()
        {
            base.HandleScaleWithScreenSize();
            if (OnHandleScaleCallBack != null)
            {
                OnHandleScaleCallBack(this);
                OnHandleScaleCallBack = null;
            }
        }

    }
}
