/*
 * Shows patch progress and log lines on the launcher's UI on top of a shared base class.
 * UpdateProgressChanged sends the progress-bar, percent and size updates through the base
 * dispatcher, then logs the step message; SetLogText shortens slash-separated paths before writing
 * them to the log label.
 */
using System;
using System.Linq;

using RalreRo.Scripts.Common.CustomLauncher.Base;

using MHLab.Patch.Core.Client.Localization;
using MHLab.Patch.Core.Client.Progresses;
using MHLab.Patch.Core.Utilities;

namespace RalreRo.Scripts.Common.CustomLauncher
{
    public class RalreRoUiCommon : RalreRoUIBase
    {
        public override void UpdateProgressChanged(UpdateProgress e)
        {
            _dispatcher.Invoke(() =>
            {
                // Clamping to 1 avoids dividing by zero when TotalSteps is 0, so 0 of 0 steps
                // shows 0.
                var total = Math.Max(e.TotalSteps, 1);
                var progressPercentage = (float)e.CurrentSteps / total;
                var progressPercent = ((e.CurrentSteps * 100) / total).ToString();

                SetProgressBar(progressPercentage);
                SetProcessPercentText(progressPercent);

                // The step counts go to the size formatter, so they are shown as sizes with two
                // decimals.
                var downloadProgressSize = FormatUtility.FormatSizeDecimal(e.CurrentSteps, 2);
                var downloadTotalSize = FormatUtility.FormatSizeDecimal(e.TotalSteps, 2);
                SetSizeProgressText(downloadProgressSize + "/" + downloadTotalSize);

            });
            // Logging runs after the dispatcher call, outside the UI delegate.
            Log(e.StepMessage);

        }

        public override void SetLogText(string logStr)
        {
            // Does nothing when the log label is missing.
            if (_logs != null)
            {
                // Example: "a/b/c/d" becomes "a/.../d", while "a/b" has only two segments and is
                // kept as is.
                var segments = logStr.Split('/');
                string toLogStr;
                if (segments.Length > 2)
                {
                    toLogStr = segments.FirstOrDefault();
                    toLogStr += "/.../";
                    toLogStr += segments[segments.Length - 1];
                }
                else
                    toLogStr = logStr;
                _logs.text = toLogStr;
            }
        }
    }
}
