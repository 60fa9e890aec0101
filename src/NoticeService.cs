using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Parse;
using UnityEngine;

namespace Alritix.AOM
{
    public class NoticeService
    {
        private static NoticeService _instance;

        public static NoticeService Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new NoticeService();
                }
                return _instance;
            }
        }

        /// <summary>
        /// A coroutine: waits for the query of every notice, then calls back with them, or with
        /// null when the query fails.
        /// </summary>
        public IEnumerator FindAll(Action<IList<Notice>> callback)
        {
            Task<IEnumerable<Notice>> task = new ParseQuery<Notice>().FindAsync();
            while (!task.IsCompleted)
            {
                yield return null;
            }

            if (task.IsFaulted || task.IsCanceled)
            {
                Debug.LogError("Find notices fail");
                callback(null);
            }
            else
            {
                callback(task.Result.ToList());
            }
        }
    }
}
