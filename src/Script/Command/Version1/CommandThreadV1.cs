/*
 * Runs the parsed V1 command list as a Unity coroutine. RunCommandsV1 walks commands by CommandId,
 * branches for choice and if blocks, and forwards content, function and character commands to the
 * shared, order-sorted responder list. It pauses to apply state and to wait for input. Loading
 * replays from command 1: commands below startCommand are fast-forwarded to rebuild scene state
 * without display or waiting, and then execution goes live. Run, Next, Jump and Terminate change
 * STATUS or CommandId from outside, and the coroutine picks up the change on its next check.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace QuavoTo.V1
{
    public class CommandThreadV1 : CommandThread
    {
        /// <summary>
        /// Static, so every thread shares one responder list, kept sorted by ascending GetOrder;
        /// the first responder that handles a command ends the search.
        /// </summary>
        static List<CommandResponder> m_responders;
        public static void RegisterResponder(CommandResponder responder)
        {
            if (m_responders == null) m_responders = new List<CommandResponder>();
            // Registering the same responder twice has no effect.
            if(!m_responders.Contains(responder))
            {
                m_responders.Add(responder);
                m_responders.Sort((a, b) => { return a.GetOrder() - b.GetOrder(); });
            }
        }

        public static void UnregisterResponder(CommandResponder responder)
        {
            if (m_responders != null) m_responders.Remove(responder);
        }

        public void Force()
        {
            if (m_responders != null)
            {
                foreach (CommandResponder r in m_responders)
                    r.Force(STATUS == COMMAND_STATUS.PLAYING);
            }
        }

        public override void Init(CommandEngine _engine, string text, int commandId)
        {
            base.Init(_engine, text, commandId);
            m_commands = CommandParser.Parse(text);
        }

        /// <summary>
        /// One input does one thing, in this order of priority: resume a pause, finish the
        /// typewriter text, release a WAITING status to PLAYING, or finish canvas animations.
        /// </summary>
        public override void Next()
        {
            if (IsPaused)
                Resume();
            else if (GameUIManager.Instance.GameText.TypeWriting)
                GameUIManager.Instance.GameText.CompleteTypeAnimation();
            else if (STATUS == COMMAND_STATUS.WAITING)
                STATUS = COMMAND_STATUS.PLAYING;
            else
                CanvasManager.FinishAnimations();
        }

        /// <summary>
        /// Replays from command 1 with commandId as startCommand, so earlier commands rebuild the
        /// scene state silently and play becomes live at commandId.
        /// </summary>
        public override void Load(int commandId)
        {
            CommandId = 1;
            SceneStateManager.ResetState();
            Force();
            StartCoroutine(RunCommandsV1(commandId));
        }
        
        /// <summary>
        /// Like Load, but the coroutine applies state and stops as soon as CommandId moves past
        /// commandId.
        /// </summary>
        public void LoadAndStop(int commandId)
        {
            CommandId = 1;
            SceneStateManager.ResetState();
            Force();
            StartCoroutine(RunCommandsV1(commandId, true));
        }

        /// <summary>
        /// Only sets the index; the running coroutine reads it when it fetches the next command or
        /// polls for a change.
        /// </summary>
        public override void Jump(int commandId)
        {
            CommandId = commandId;
        }

        public override void Run()
        {
            if (STATUS == COMMAND_STATUS.READY_TO_PLAY)
                STATUS = COMMAND_STATUS.PLAYING;
        }

        public override void Pause()
        {
            GameUIManager.Instance.Paused = true;
            IsPaused = true;
        }

        public override void Resume()
        {
            if(IsPaused)
            {
                IsPaused = false;
                GameUIManager.Instance.Paused = false;
            }
        }

        /// <summary>
        /// Takes effect after the current command finishes, when the coroutine turns TERMINATING
        /// into TERMINATED.
        /// </summary>
        public override void Terminate()
        {
            if (STATUS != COMMAND_STATUS.END)
                STATUS = COMMAND_STATUS.TERMINATING;
        }
        
        /// <summary>
        /// Blocks until the thread is PLAYING; an INITED thread becomes READY_TO_PLAY and then
        /// waits for Run. If the player name is empty, it waits half a second and opens the
        /// nickname input before applying.
        /// </summary>
        IEnumerator ApplyState()
        {
            if (STATUS == COMMAND_STATUS.INITED)
                STATUS = COMMAND_STATUS.READY_TO_PLAY;
            while (STATUS != COMMAND_STATUS.PLAYING)
                yield return null;

            if (string.IsNullOrEmpty(GameManager.Instance.PlayerName))
            {
                yield return new WaitForSeconds(0.5f);
                yield return GameUIManager.OpenInputNickName(false);
            }

            SceneStateManager.ApplyState(Engine);
            CanvasManager.ApplyLoad();
        }

        /// <summary>
        /// startCommand splits replay from live play: commands before it only rebuild state, while
        /// commands at or after it display and wait. executeOnlyOne stops the run once CommandId
        /// passes startCommand.
        /// </summary>
        IEnumerator RunCommandsV1(int startCommand = 1, bool executeOnlyOne = false)
        {
            Command current = GetCommand(CommandId, m_commands);
            while (current != null)
            {
                if (CommandId >= startCommand)
                    EditorInteractManager.OnCommandExecute(CommandId);
                if (current.GetType() == typeof(ChoiceStartCommand))
                {
                    ChoiceStartCommand choiceStart = (ChoiceStartCommand)current;
                    // Live choices wait for the player. During replay the branch containing
                    // startCommand is re-entered instead: with no options it jumps to the end,
                    // with startCommand at or past the end it enters the last option's body, and
                    // otherwise it enters the last option whose Id is at most startCommand.
                    if (CommandId >= startCommand)
                    {
                        // Object choices wait for a left click whose canvas hit-test name equals
                        // an option's Text, then jump into that option's body at its Id plus one.
                        if(choiceStart.useObjects)
                        {
                            yield return ApplyState();
                            bool choosen = false;
                            while(!choosen)
                            {
                                if(Input.GetMouseButtonDown(0))
                                {
                                    string s = CanvasManager.HitTest();
                                    if(!string.IsNullOrEmpty(s))
                                    {
                                        foreach(var c in choiceStart.choices)
                                        {
                                            if(c.Text == s)
                                            {
                                                choosen = true;
                                                CommandId = c.Id+1;
                                                break;
                                            }
                                        }
                                    }
                                }
                                yield return null;
                            }
                        } else
                        {
                            GameManager.Instance.AutoStop();
                            GameUIManager.Instance.OpenQuestion(choiceStart);
                            yield return ApplyState();
                            // The loop polls every frame until another call, such as Jump, changes
                            // CommandId.
                            int prevCommand = CommandId;
                            while (prevCommand == CommandId)
                                yield return null;
                        }
                    }
                    else if (choiceStart.choices.Count == 0)
                        CommandId = choiceStart.choiceEnd.Id;
                    else if (startCommand >= choiceStart.choiceEnd.Id)
                        CommandId = choiceStart.choices[choiceStart.choices.Count - 1].Id + 1;
                    else
                    {
                        // Example: with options at Ids 5, 9 and 14 and startCommand 11, CommandId
                        // becomes 10, replaying option 9's body up to 11.
                        for (int i = choiceStart.choices.Count - 1; i >= 0; --i)
                        {
                            int cId = choiceStart.choices[i].Id;
                            if (cId <= startCommand)
                            {
                                // A saved position on an option line itself moves startCommand to
                                // this ChoiceStart and steps back one command. That command
                                // replays, and the ChoiceStart is then reached live and shows the
                                // question again.
                                if (cId == startCommand)
                                {
                                    startCommand = CommandId;
                                    --CommandId;
                                }
                                else
                                {
                                    CommandId = cId + 1;
                                }
                                break;
                            }
                        }
                        // Ensures CommandId moves off this ChoiceStart when no option matched.
                        if (CommandId == choiceStart.Id)
                            ++CommandId;
                    }
                }
                else if (current.GetType() == typeof(ChoiceCommand))
                {
                    // Reaching an option means the previous option's body has ended, so control
                    // skips to the shared end.
                    ChoiceCommand choice = (ChoiceCommand)current;
                    CommandId = choice.choiceEnd.Id;
                }
                else if (current.GetType() == typeof(ChoiceRestartCommand))
                {
                    ChoiceRestartCommand restart = (ChoiceRestartCommand)current;
                    // Restarts only when live and past startCommand; during replay, or with no
                    // linked start, the command is stepped over.
                    if (restart.choiceStart != null && CommandId > startCommand)
                        CommandId = restart.choiceStart.Id;
                    else
                        ++CommandId;
                }
                else if (current.GetType() == typeof(ChoiceEndCommand))
                {
                    // The end is a display point when live; Clear then wipes the scene state
                    // before what follows.
                    if (CommandId >= startCommand)
                        yield return ApplyState();
                    if (((ChoiceEndCommand)current).Clear)
                        SceneStateManager.ResetState();
                    ++CommandId;
                }
                else if(current.GetType() == typeof(SetExpressionCommand))
                {
                    // Assignments run only live, so replay does not apply them again.
                    if (CommandId >= startCommand)
                    {
                        yield return ApplyState();
                        if (GameManager.Instance.LoadedSaveData != null && GameManager.Instance.LoadedSaveData.Data != null)
                            GameManager.Instance.LoadedSaveData.Data.Assign(((SetExpressionCommand)current).Expression);
                    }
                    ++CommandId;
                }
                else if (current.GetType() == typeof(ConditionStartCommand))
                {
                    ConditionStartCommand conditionStart = (ConditionStartCommand)current;
                    // Live: jumps into the first branch whose expression Compare accepts, or to
                    // the end if none does. Without save data, CommandId steps to the first
                    // ConditionCommand, which jumps to the end, so the whole block is skipped.
                    if (CommandId >= startCommand)
                    {
                        if (GameManager.Instance.LoadedSaveData != null && GameManager.Instance.LoadedSaveData.Data != null)
                        {
                            Expressions ex = GameManager.Instance.LoadedSaveData.Data;
                            bool isSetted = false;
                            foreach (var condition in conditionStart.conditions)
                            {
                                if(ex.Compare(condition.Expression))
                                {
                                    CommandId = condition.Id + 1;
                                    isSetted = true;
                                    break;
                                }
                            }
                            if (!isSetted)
                                CommandId = conditionStart.conditionEnd.Id;
                        }
                        else
                            ++CommandId;
                    }
                    else if (startCommand >= conditionStart.conditionEnd.Id)
                        CommandId = conditionStart.conditionEnd.Id;
                    else
                    {
                        // During replay the branch holding startCommand is re-entered: a
                        // startCommand at or past the end jumps there, and otherwise the last
                        // branch with Id at most startCommand is entered.
                        for (int i = conditionStart.conditions.Count - 1; i >= 0; --i)
                        {
                            int cId = conditionStart.conditions[i].Id;
                            if (cId <= startCommand)
                            {
                                CommandId = cId+1;
                                break;
                            }
                        }
                        if (CommandId == conditionStart.Id)
                            ++CommandId;
                    }
                }
                else if (current.GetType() == typeof(ConditionCommand))
                {
                    // Reached when a branch body ends; skips the remaining branches.
                    ConditionCommand condition = (ConditionCommand)current;
                    CommandId = condition.conditionEnd.Id;
                }
                else if (current.GetType() == typeof(ConditionEndCommand))
                {
                    if (CommandId >= startCommand)
                        yield return ApplyState();
                    if (((ConditionEndCommand)current).Clear)
                        SceneStateManager.ResetState();
                    ++CommandId;
                }
                else if (current.GetType() == typeof(ContentCommand))
                {
                    ContentCommand content = (ContentCommand)current;
                    // Responders receive "content" with NickName then Text, and the first one that
                    // returns true ends the search.
                    if (m_responders != null)
                    {
                        var args = new List<string>();
                        args.Add(content.NickName);
                        args.Add(content.Text);
                        foreach (CommandResponder r in m_responders)
                        {
                            if (r.ApplyCommandToState("content", args, SceneStateManager.GetState(), Engine))
                                break;
                        }
                    }
                    // Live text is applied and waits for input; replayed text is cleared from the
                    // scene state immediately.
                    if (CommandId >= startCommand)
                    {
                        yield return ApplyState();
                        yield return WaitInput();
                    }else
                    {
                        var screenState = SceneStateManager.GetState();
                        screenState.ClearImmediate();
                    }
                    // Only live lines are recorded in the history.
                    if (CommandId >= startCommand && GameManager.Instance.LoadedSaveData != null && GameManager.Instance.LoadedSaveData.HistoryTextIDs != null)
                        GameManager.Instance.LoadedSaveData.HistoryTextIDs.Add(CommandId);
                    ++CommandId;
                }
                else if (current.GetType() == typeof(FuncCommand))
                {
                    FuncCommand fc = (FuncCommand)current;
                    bool applied = false;
                    // A function that no responder handles is skipped.
                    if (m_responders != null)
                    {
                        foreach (CommandResponder r in m_responders)
                        {
                            if (r.ApplyCommandToState(fc.Name, fc.Args, SceneStateManager.GetState(), Engine))
                            {
                                applied = true;
                                break;
                            }
                        }
                    }
                    ++CommandId;
                }
                else if (current.GetType() == typeof(CharacterCommand))
                {
                    CharacterCommand cc = (CharacterCommand)current;
                    // Responders see Name, FuncName and then the arguments, as one list.
                    var args = new List<string>();
                    args.Add(cc.Name);
                    args.Add(cc.FuncName);
                    args.AddRange(cc.Args);

                    if (m_responders != null)
                    {
                        foreach (CommandResponder r in m_responders)
                        {
                            if (r.ApplyCommandToState("character", args, SceneStateManager.GetState(), Engine))
                                break;
                        }
                    }
                    ++CommandId;
                }
                else if (current.GetType() == typeof(WaitCommand))
                {
                    if (CommandId >= startCommand)
                    {
                        yield return ApplyState();
                        WaitCommand cmd = (WaitCommand)current;
                        // Waits Time seconds first, then for input, if both are set.
                        if (cmd.Time > 0)
                            yield return new WaitForSeconds(cmd.Time);
                        if (cmd.WaitForInput)
                            yield return WaitInput();
                    }
                    ++CommandId;
                }
                else if (current.GetType() == typeof(ClearCommand))
                {
                    // Runs during replay too.
                    SceneStateManager.ResetState();
                    ++CommandId;
                }
                else if (current.GetType() == typeof(PurchaseCommand))
                {
                    // Only advances.
                    PurchaseCommand cmd = (PurchaseCommand)current;
                    ++CommandId;
                }
                else
                {
                    // Any other command type runs its own Execute.
                    current.Execute(Engine);
                    ++CommandId;
                }

                // screen force apply logic
                if (CommandId >= startCommand && SceneStateManager.IsApplyRequested())
                    yield return ApplyState();

                // screen waiting logic
                while (SceneStateManager.Busy())
                    yield return null;

                // Before this check, a requested apply is honored when live, and the loop waits
                // each frame while the scene is busy, also during replay.
                if (executeOnlyOne && CommandId > startCommand)
                {
                    executeOnlyOne = false;
                    yield return ApplyState();
                    yield break;
                }

                // if terminate command executed
                if (STATUS == COMMAND_STATUS.TERMINATING)
                {
                    STATUS = COMMAND_STATUS.TERMINATED;
                    yield break;
                }

                // When GetCommand returns null, past the last command, the loop ends.
                current = GetCommand(CommandId, m_commands);
            }
            
            // if reached end of scenario
            STATUS = COMMAND_STATUS.END;
            // A terminated run has already returned, so only a run that reaches the end marks END
            // and ends the chapter.
            GameManager.Instance.EndChapter();
        }
    }
}
