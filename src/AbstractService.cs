using System;
using Parse;
using UnityEngine;
using System.Threading.Tasks;

namespace Alritix.AOM
{
    public abstract class AbstractService
    {
        /// <summary>
        /// Hands the task to the callback once it has finished, whether it ran to completion,
        /// faulted or was cancelled.
        /// </summary>
        protected void ContinueWhenTaskCompleted(Task task, Action<Task> callback)
        {
            if (task.IsCompleted)
            {
                callback(task);
            }
            else
            {
                task.ContinueWith(callback);
            }
        }

        protected void ContinueWhenTaskCompleted<T>(Task<T> task, Action<Task<T>> callback)
        {
            if (task.IsCompleted)
            {
                callback(task);
            }
            else
            {
                task.ContinueWith(callback);
            }
        }

        /// <summary>
        /// Reports a task that faulted or was cancelled: each Parse error is logged and handed to
        /// the user service (which acts on an ended session), then error gets the last message.
        /// </summary>
        protected void ReportError(Task task, IUserService userService, Action<string> error)
        {
            string message = "Cancelled";
            if (task.Exception != null)
            {
                foreach (ParseException ex in task.Exception.InnerExceptions)
                {
                    ServiceException e = new ServiceException(ex.Code, ex.Message, ex);
                    userService.HandleParseError(e);
                    Debug.LogErrorFormat("{0} fail - {1}. Error Code: {2}", GetType().Name, ex.Message, ex.Code);
                    message = e.Message;
                }
            }
            error(message);
        }
    }
}
