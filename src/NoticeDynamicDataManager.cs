/*
 * Loads notice pages once per app run and signals when done. Awake registers a persistent
 * singleton. LoadDynamicContent fetches the notices, sorts them by Order and starts one download
 * coroutine per notice, each filling its own slot in dynamicData. When every coroutine has
 * finished, or when there is no connection or no notices, EndProcess sets loadedSuccess and raises
 * ParseDynamicDataLoaded.
 */
using UnityEngine;
using System.Collections;
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;

namespace Alritix.AOM
{
    public class NoticeDynamicDataManager : MonoBehaviour {
        private static NoticeDynamicDataManager _instance;
        private NoticeDynamicData[] dynamicData;

        bool loadedSuccess;
        int pageNum, pageFinish;

        public NoticeDynamicDataManager()
        {

        }

        //Properties
        public static NoticeDynamicDataManager Instance {
            get {
                return _instance;
            }
        }

        public NoticeDynamicData[] DynamicData { get { return dynamicData; } }
        public bool LoadedSuccess { get { return loadedSuccess; } }

        private void Awake()
        {
            _instance = this;
            DontDestroyOnLoad(gameObject);
        }

        public void LoadDynamicContent()
        {
            // loadedSuccess is set on every finishing path, failures included, so once any attempt
            // ends, later calls do nothing.
            if (!loadedSuccess)
            {
                if (SocialManager.CheckForInternetConnection())
                {
                    StartCoroutine(NoticeService.Instance.FindAll((IList<Notice> list) => { 
                        if(list == null)
                        {
                            EndProcess();
                        }
                        else if (list.Count == 0)
                        {
                            EndProcess();
                        }
                        else
                        {
                            LoadContent(list);
                        }
                    }));
                    
                }
                else
                {
                    EndProcess();
                }
            }
        }

        void LoadContent(IList<Notice> notices)
        {
            pageNum = notices.Count;
            pageFinish = 0;
            dynamicData = new NoticeDynamicData[pageNum];

            // Slots follow ascending Order, so dynamicData[0] holds the lowest-ordered notice.
            IList<Notice> orderedNotice = notices.OrderBy(notice => notice.Order).ToList();

            for(int i = 0; i < pageNum; i++)
            {
                dynamicData[i] = new NoticeDynamicData();
                StartCoroutine(DownloadingContent(i, orderedNotice[i]));
            }
        }

        /// <summary>
        /// Images are cached in persistentDataPath under the URL's file name, so notices whose URLs
        /// end in the same file name share one cached image. A failed load leaves the slot's sprite
        /// null, but the page still counts as finished.
        /// </summary>
        IEnumerator DownloadingContent(int index, Notice notice)
        {
            // String url
            string url = notice.ImageURL;
            string filename = Path.GetFileName(url);
            string localName = Application.persistentDataPath + "/" + filename;
            
            if(File.Exists(localName))
            {
                WWW localFile = new WWW("file://" + localName);
                yield return localFile;

                if (localFile.error == null)
                {
                    // The sprite uses a fixed 900 by 921 rect from the texture origin, a centred
                    // pivot and 100 pixels per unit.
                    dynamicData[index].sprite = Sprite.Create(localFile.texture, new Rect(0, 0, 900, 921), new Vector2(0.5f, 0.5f), 100.0f);
                }
            }
            else
            {
                WWW www = new WWW(url);
                yield return www;

                if (www.error == null)
                {
                    dynamicData[index].sprite = Sprite.Create(www.texture, new Rect(0, 0, 900, 921), new Vector2(0.5f, 0.5f), 100.0f);
                    // Only successful downloads are written to the cache, so a failed image is
                    // fetched from the network again next time.
                    File.WriteAllBytes(localName, www.bytes);
                }
            }

            dynamicData[index].subtitle = notice.Text;
            if (notice.URL != null)
            {
                dynamicData[index].url = notice.URL;
            }

            // Every coroutine reaches this increment, success or not, so pageFinish reaches
            // pageNum once, after the last page finishes.
            pageFinish++;
            LoadingChecker();
        }

        void LoadingChecker()
        {
            if (pageFinish == pageNum)
            {
                EndProcess();
            }
        }

        void EndProcess()
        {
            loadedSuccess = true;
            EventManager.ParseDynamicDataLoaded();
        }
    }
}
