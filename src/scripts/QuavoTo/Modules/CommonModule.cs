/*
 * Handles the "metrics" and "survey" script commands. A survey opens a modal dialog and sets a
 * busy flag that keeps IsReady false. The flag is cleared by the dialog's callback, by Force or by
 * Init.
 */
using System;
using System.Collections.Generic;
using NAudio.Wave;
using NVorbis;
using UnityEngine;
using UnityEngine.UI;

namespace QuavoTo
{
    public class CommonModule : ModuleBase<CommonModule>
    {
        public override bool ApplyCommandToState(string name, List<string> args, SceneStateManager.State state, CommandEngine engine) {
            if (name == "metrics")
            {
                // Without loaded save data nothing is sent, but the command still counts as
                // handled.
                if(args.Count > 0 && GameManager.Instance.LoadedSaveData != null){
                    if(string.Equals(args[0], "choice")){
                        // A choice metric is sent only when IsChoiced is set, and sending it
                        // resets the flag, so each choice is reported once.
                        if(UserDataManager.Instance.UserLocal.IsChoiced){
                            UserDataManager.Instance.UserLocal.IsChoiced = false;
                        }
                        else
                        {
                            return true;
                        }
                    }
                    // The second argument is optional and is sent as an empty string when missing.
                    MetricsAnalyticsData.PushData(args[0], args.Count > 1 ? args[1] : "");
                }
                return true;
            }

            if (name == "survey") {
                var dic = NamedArgs(args, 0, "title", "description", "param");

                string title = null;
                string description = null;
                string param = null;

                dic.TryGetValue("title",out title);
                dic.TryGetValue("description",out description);
                dic.TryGetValue("param",out param);

                m_busySurvey = true;
                // The callback ignores the rating and only ends the busy state.
                ModalSurvey.Show(title,description,param,rated => { m_busySurvey = false; });

                return true;
            }

            return false;
		}

        public override void Force(bool playing) {
            m_busySurvey = false;
        }

        public override void Init() {
            m_busySurvey = false;
        }

        bool m_busySurvey;
        public override bool IsReady() { return !m_busySurvey; }
    }
}
