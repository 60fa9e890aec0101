using System;
using System.Threading.Tasks;
using Parse;
using UnityEngine;

namespace Alritix.AOM
{
    /// <summary>
    /// Checks this build against the lowest version the server still accepts (the "minVersion"
    /// of its AppVersion record).
    /// </summary>
    public class VersionCheckerManager : AbstractService
    {
        public void VerifyAppVersion(Action<bool> onComplete)
        {
            Task<ParseObject> task = ParseObject.GetQuery("AppVersion").OrderByDescending("updatedAt").FirstOrDefaultAsync();

            ContinueWhenTaskCompleted(task, (t) =>
            {
                if (t.IsFaulted || t.IsCanceled || t.Result == null)
                {
                    // Without a published minimum the version cannot be refused.
                    Debug.LogError("Verify app version: no minimum version from the server");
                    onComplete(true);
                }
                else
                {
                    onComplete(new Version(Application.version) >= new Version(t.Result.Get<string>("minVersion")));
                }
            });
        }
    }
}
