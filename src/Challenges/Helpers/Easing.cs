using UnityEngine;

namespace Challenges.Helpers
{
    /// <summary>
    /// Curve helpers mapping a time in [0, totalTime] to a value from minValue to maxValue. Only
    /// times above totalTime are clamped; Mathf.Lerp then clamps the curve factor to [0, 1], so
    /// negative times return minValue.
    /// </summary>
    public static class Easing
    {
        /// <summary>
        /// returns a value between the minValue and maxValue based on the currentTime mapped out on the EaseOut Sine Curve returns
        /// and exact minValue OR maxValue if currentTime is greater than totalTime
        /// </summary>
        /// <param name="currentTime">Point of interest on the Sine curve to obtain a value from</param>
        /// <param name="minValue">the value to start at. If currentTime >= totalTime this value will never exceed maxValue so if you want
        /// to return always the maxvalue set currentTime and totalTime to the same value</param>
        /// <param name="maxValue">the max value possible. If currentTime is equal to totalTime then this value is returned</param>
        /// <param name="totalTime">default 1f set it to your max value you want  to reach over the period in seconds the enum is expected to execute</param>
        /// <returns></returns>
        public static float EaseOut(float currentTime, float minValue, float maxValue, float totalTime = 1) {
            // Clamping here keeps the ratio at 1 or below before the curve is applied, so
            // overshooting time returns maxValue.
            if (currentTime > totalTime) currentTime = totalTime;
            var morphTime = currentTime / totalTime;

            // get time on sin curve from 0 to PIover2 in radians 
            morphTime = Mathf.Sin(morphTime * Mathf.PI *  0.5f);
            return Mathf.Lerp(minValue, maxValue, morphTime);
        }
        
        /// <summary>
        /// returns a value between the minValue and maxValue based on the currentTime mapped out on the EaseIn Sine Curve returns
        /// and exact minValue OR maxValue if currentTime is greater than totalTime
        /// </summary>
        /// <param name="currentTime">Point of interest on the Sine curve to obtain a value from</param>
        /// <param name="minValue">the value to start at. If currentTime >= totalTime this value will never exceed maxValue so if you want
        /// to return always the maxvalue set currentTime and totalTime to the same value</param>
        /// <param name="maxValue">the max value possible. If currentTime is equal to totalTime then this value is returned</param>
        /// <param name="totalTime">default 1f set it to your max value you want  to reach over the period in seconds the enum is expected to execute</param>
        /// <returns></returns>
        public static float EaseIn(float currentTime, float minValue, float maxValue, float totalTime = 1)
        {
            if (currentTime > totalTime) currentTime = totalTime;
            var morphTime = currentTime / totalTime;

            // get time on sin curve from 0 to PIover2 in radians 
            morphTime = 1 - Mathf.Cos(morphTime * Mathf.PI * 0.5f);
            
            return Mathf.Lerp(minValue, maxValue, morphTime);
        }
        
        public static float ExponentialEase(float currentTime, float minValue, float maxValue, float totalTime = 1)
        {
            if (currentTime > totalTime) currentTime = totalTime;
            var morphTime = currentTime / totalTime;

            // get time on exponential curve
            morphTime *= morphTime;
            return Mathf.Lerp(minValue, maxValue, morphTime);
        }
        
        public static float SmoothStep(float currentTime, float minValue, float maxValue, float totalTime = 1)
        {
            if (currentTime > totalTime) currentTime = totalTime;
            var morphTime = currentTime / totalTime;

            // get the time on the smooth step curve
            morphTime =  morphTime * morphTime * (3f - 2f * morphTime);
            
            return Mathf.Lerp(minValue, maxValue, morphTime);
        }
        
        
        public static float SmootherStep(float currentTime, float minValue, float maxValue, float totalTime = 1)
        {
            if (currentTime > totalTime) currentTime = totalTime;
            var morphTime = currentTime / totalTime;

            // get time on smoother step
            morphTime = Mathf.Pow(morphTime,3)  *   (morphTime  *   (6f * morphTime-15f) + 10f);
            
            return Mathf.Lerp(minValue, maxValue, morphTime);
        }
        
    }
}
