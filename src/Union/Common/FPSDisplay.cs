/*
 * Tracks frame timing and draws it on screen. Each Update folds Time.deltaTime into a smoothed
 * frame time and feeds that into running sums and min/max values. These live in static fields, so
 * all instances and any caller share one set of statistics. Report turns what has built up into a
 * text line and then clears it, so each call covers the frames since the last Report or Start.
 * OnGUI draws the smoothed figures only while the static IsOn is set.
 */
using UnityEngine;

namespace Union.Common
{
    public class FPSDisplay : MonoBehaviour
    {
        public static bool IsOn = false;

        public Color Color = Color.white;
        public Color Color2 = Color.black;
        public float HeightDividend = 20f;
        /// <summary>
        /// Weight of the newest frame in the moving average; 1 shows the raw frame time, and
        /// smaller values smooth more.
        /// </summary>
        public float AveragingRatio = 0.1f;
        public TextAnchor Align;

        public static float DeltaTime = 0.0f;
        public static float DeltaTimeMS = 0.0f;
        public static float FPS = 0.0f;

        public static float DeltaTimeMSSum = 0.0f;
        public static float FPSSum = 0.0f;
        public static float SumCounter = 0;
        /// <summary>
        /// -1 marks a min or max as unset, so the first sample after a reset always replaces it.
        /// </summary>
        public static float DeltaTimeMSMin = -1f;
        public static float DeltaTimeMSMax = -1f;
        public static float FPSMin = -1f;
        public static float FPSMax = -1f;

        public static void ResetMinMax()
        {
            DeltaTimeMSMin = -1f;
            DeltaTimeMSMax = -1f;
            DeltaTimeMSSum = 0;
            FPSMin = -1f;
            FPSMax = -1f;
            FPSSum = 0;
            SumCounter = 0;
        }

        private void Start()
        {
            ResetMinMax();
        }

        private void Update()
        {
            // Exponential moving average: with ratio 0.1, a stored 16 ms and a 26 ms frame, the
            // value moves a tenth of the gap, to 17 ms.
            DeltaTime += (Time.deltaTime - DeltaTime) * this.AveragingRatio;
            DeltaTimeMS = DeltaTime * 1000f;
            // FPS is the reciprocal of the smoothed time, not an average of per-frame rates.
            FPS = 1f / DeltaTime;

            DeltaTimeMSSum += DeltaTimeMS;
            if (DeltaTimeMS < DeltaTimeMSMin || DeltaTimeMSMin < 0)
                DeltaTimeMSMin = DeltaTimeMS;
            if (DeltaTimeMS > DeltaTimeMSMax || DeltaTimeMSMax < 0)
                DeltaTimeMSMax = DeltaTimeMS;

            FPSSum += FPS;
            if (FPS < FPSMin || FPSMin < 0)
                FPSMin = FPS;
            if (FPS > FPSMax || FPSMax < 0)
                FPSMax = FPS;

            ++SumCounter;
        }

        public static string Report()
        {
            var result = "FPS:";
            result += $" [current:{(int)FPS}/{(int)DeltaTimeMS}ms] ";

            // Averages and min/max appear only after at least two samples; the division turns the
            // sums into averages in place, and ResetMinMax then clears them.
            if (SumCounter >= 2)
            {
                FPSSum /= SumCounter;
                DeltaTimeMSSum /= SumCounter;

                result += $" [avg:{(int)FPSSum}/{(int)DeltaTimeMSSum}ms] ";
                result += $" [min:{(int)FPSMin}/{(int)DeltaTimeMSMin}ms] ";
                result += $" [max:{(int)FPSMax}/{(int)DeltaTimeMSMax}ms] ";
            }

            ResetMinMax();
            return result;
        }

        private void OnGUI()
        {
            if (!IsOn)
                return;

            int w = Screen.width, h = Screen.height;

            GUIStyle style = new GUIStyle();

            // The box is half the screen wide (integer halving, so 1921 px gives 960) and
            // 1/HeightDividend of it high; at 1920x1080 with 20 that is 960x54, and LowerRight
            // places it at (960, 1026).
            float dw = w / 2;
            float dh = h / this.HeightDividend;

            float x = 0;
            float y = 0;

            if (this.Align == TextAnchor.UpperLeft || this.Align == TextAnchor.MiddleLeft || this.Align == TextAnchor.LowerLeft )
                x = 0;
            else if (this.Align == TextAnchor.UpperCenter || this.Align == TextAnchor.MiddleCenter || this.Align == TextAnchor.LowerCenter)
                x = (w - dw) / 2;
            else if (this.Align == TextAnchor.UpperRight || this.Align == TextAnchor.MiddleRight || this.Align == TextAnchor.LowerRight)
                x = w - dw;

            if (this.Align == TextAnchor.UpperLeft || this.Align == TextAnchor.UpperCenter || this.Align == TextAnchor.UpperRight )
                y = 0;
            else if (this.Align == TextAnchor.MiddleLeft || this.Align == TextAnchor.MiddleCenter || this.Align == TextAnchor.MiddleRight)
                y = (h - dh) / 2;
            else if (this.Align == TextAnchor.LowerLeft || this.Align == TextAnchor.LowerCenter || this.Align == TextAnchor.LowerRight)
                y = h - dh;

            Rect rect = new Rect(x, y, dw, dh);
            style.alignment = this.Align;
            style.fontSize = Mathf.FloorToInt(dh);
            string text = string.Format("{0:0.0} ms ({1:0.} fps)", DeltaTimeMS, FPS);
            style.normal.textColor = this.Color;
            GUI.Label(rect, text, style);

            // shadow
            if (this.Color2.a > 0)
            {
                // With a visible Color2, the text is drawn again 4 px up-left in the main color,
                // then 2 px up-left in Color2 on top of both.
                rect.x -= 4;
                rect.y -= 4;
                GUI.Label(rect, text, style);
                style.normal.textColor = this.Color2;
                rect.x += 2;
                rect.y += 2;
                GUI.Label(rect, text, style);
            }
        }
    }
}
