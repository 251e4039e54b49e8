/*
 * Walks a fixed startup sequence of steps, advancing one step whenever accumulated frame time
 * exceeds the threshold for leaving the current step. Update feeds elapsed milliseconds,
 * StepHasChanged reports each transition once, and Start leaves the waiting step. The setter
 * raises any earlier step to Step_WaitToStartEmulation, so the logo steps after the first are
 * skipped.
 */
namespace TalbeRia
{
    class RenderingStepManager
    {
        public enum RenderingSteps
        {
            Step_Logo1_BeginFadeIn,
            Step_Logo1_EndFadeIn,
            Step_Logo1_BeginFadeOut,
            Step_Logo1_EndOfFadeOut,
            Step_Logo2_BeginFadeIn,
            Step_Logo2_EndFadeIn,
            Step_Logo2_BeginFadeOut,
            Step_Logo2_EndOfFadeOut,
            Step_WaitToStartEmulation,
            Step_Emulation_BeginFadeIn,
            Step_Emulation,
        };
        
        private RenderingSteps renderingStep = RenderingSteps.Step_Logo1_BeginFadeIn;
        private bool stepHasChanged = true;
        private float msSinceBegining = 0;
        /// <summary>
        /// Entry n+1 is the elapsed ms that step n must exceed to end; a 0 lets a step end on the
        /// first Update with positive elapsed time.
        /// </summary>
        private int[] timeKeys =
        {
            -1,
            -1,
            0,
            0,
            0,
            0,
            0,
            0,
            0,
            0,
            0,
        };

        public RenderingSteps RenderingStep
        {
            get
            {
                return renderingStep;
            }
            private set
            {
                if (value < RenderingSteps.Step_WaitToStartEmulation)
                {
                    value = RenderingSteps.Step_WaitToStartEmulation;                    
                }
                renderingStep = value;
                this.stepHasChanged = true;
            }
        }

        public bool StepHasChanged
        {
            get
            {
                // Reading clears the flag, so only the first reader after a change sees true.
                if (this.stepHasChanged == true)
                {
                    this.stepHasChanged = false;
                    return true;
                }
                return false;
            }
        }

        public int GetTimeBeforeNextStep()
        {
            // Step_Emulation is the last step, so no time is left before a next one.
            if (RenderingStep == RenderingSteps.Step_Emulation)
                return 0;
            // Example: at Step_WaitToStartEmulation after 5 ms this gives 0 - 5 = -5; a negative
            // result means the threshold is already passed.
            return (int)(timeKeys[(int)RenderingStep + 1] - msSinceBegining);
        }

        public void Start()
        {
            if (RenderingStep == RenderingSteps.Step_WaitToStartEmulation)
            {
                RenderingStep++;
            }
        }

        public void Update(float msSinceLastFrame)
        {
            if (RenderingStep < RenderingSteps.Step_Emulation)
            {
                msSinceBegining += msSinceLastFrame;
                if (msSinceBegining > timeKeys[(int)RenderingStep + 1])
                {
                    RenderingStep++;
                }
            }
        }
    }
}
