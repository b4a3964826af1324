using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace LuaFramework
{
    /// <summary>
    /// The script the startup scene activates after the splash: starts the game, runs work handed
    /// over from other threads, and shows the scene's message box.
    /// </summary>
    public class Main : MonoBehaviour
    {
        public static Main inst;

        public GameObject msgBox;
        public Text msgText;
        public Button okButton;
        public Button cancelButton;

        Queue<Action> pending = new Queue<Action>();

        public bool isShowMsgBox
        {
            get { return msgBox.activeSelf; }
        }

        void Awake()
        {
            inst = this;
        }

        void Start()
        {
            if (Application.platform == RuntimePlatform.Android)
            {
                Client.Init();
            }
            GameManager.Start();
        }

        /// <summary>
        /// Runs the action on the main thread, in the next Update. Safe to call from any thread.
        /// </summary>
        public void PendingAction(Action action)
        {
            lock (pending)
            {
                pending.Enqueue(action);
            }
        }

        void Update()
        {
            while (true)
            {
                Action action;
                lock (pending)
                {
                    if (pending.Count == 0) break;
                    action = pending.Dequeue();
                }
                action();
            }
        }

        /// <summary>
        /// Shows the tip; the player's OK or Cancel hides the box and calls ok or cancel.
        /// </summary>
        public void ShowMsgBox(string tip, UnityAction ok, UnityAction cancel)
        {
            msgText.text = tip;
            okButton.onClick.RemoveAllListeners();
            cancelButton.onClick.RemoveAllListeners();
            okButton.onClick.AddListener(() => Answer(ok));
            cancelButton.onClick.AddListener(() => Answer(cancel));
            msgBox.SetActive(true);
        }

        void Answer(UnityAction action)
        {
            msgBox.SetActive(false);
            if (action != null) action();
        }
    }
}
