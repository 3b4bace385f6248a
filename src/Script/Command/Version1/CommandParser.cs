/*
 * Turns V1 script text into a flat command list. Parse strips block comments, splits the text into
 * lines and hands each to ParseCommands, which may consume several lines through its ref index for
 * "{ }" blocks and recurses into nested bodies. Choice and if blocks are flattened into start,
 * option or condition, body and end commands that are linked by object references. Ids are
 * numbered from 1 only after the whole list is built, and the thread navigates by those Ids. Lines
 * that match no keyword become FuncCommand entries.
 */
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace QuavoTo.V1
{
    public class CommandParser
    {
        public static List<Command> Parse(string text)
        {
            RemoveMultilineComments(ref text);
            // Lines keep any '\r'; the Trim in ParseCommands and Code removes it.
            string[] textArray = text.Split('\n');
            List<Command> commands = new List<Command>();
            for(int i=0;i<textArray.Length;++i)
                ParseCommands(ref i, textArray, ref commands);
            for (int i = 0; i < commands.Count; ++i)
                commands[i].Id = i + 1;
            return commands;
        }

        /// <summary>
        /// Splits on commas and rejoins quoted arguments that contain commas. Example: `"a, b", c`
        /// splits into `"a`, ` b"` and ` c`. The first piece opens a quote, so pieces are joined
        /// until one ends in a quote, giving "a, b", then "c". Unquoted pieces keep their trailing
        /// spaces, and a quote that never closes absorbs every remaining piece.
        /// </summary>
        static void ParseArgs(string s, List<string> result)
        {
            string[] splited = s.Split(',');
            for(int i=0;i<splited.Length;++i)
            {
                string t = splited[i].TrimStart();
                if(t.Length==0 || t[0]!='"')
                {
                    result.Add(t);
                    continue;
                }
                // Drops the opening quote; if the same piece also ends in a quote, only the text
                // before that closing quote is kept, without the trailing spaces.
                t = t.Substring(1);
                string tr = t.TrimEnd();
                if(tr.Length>0 && tr[tr.Length - 1]=='"')
                {
                    result.Add(t.Substring(0, tr.Length - 1));
                    continue;
                }
                // Advances the shared index i, so the joined pieces are not read again by the
                // outer loop.
                while (++i < splited.Length)
                {
                    string splitedTrim = splited[i].TrimEnd();
                    if(splitedTrim.Length > 0 && splitedTrim[splitedTrim.Length - 1] == '"')
                    {
                        t += "," + splited[i].Substring(0, splitedTrim.Length - 1);
                        break;
                    }else
                        t += "," + splited[i];
                }
                result.Add(t);
            }
        }

        /// <summary>
        /// Parses the command that starts at textArray[i] and appends it to commands. Blocks move i
        /// to their closing line, and a line peeked beyond the command is given back with --i so
        /// the caller's loop reads it next.
        /// </summary>
        static void ParseCommands(ref int i, string[] textArray, ref List<Command> commands)
        {
            string line = textArray[i];
            // Everything after "//" is dropped, even inside quotes.
            RemoveLineComment(ref line);
            line = line.Trim();
            if (line.Length == 0)
                return;
            // For "@name ..." lines, atIndex is the space that ends the name, and such a line with
            // no space is ignored. For other lines it is 0, so a '(' at position 0 marks a content
            // line.
            int atIndex = line[0] == '@' ? line.IndexOf(' ') : 0;
            if (atIndex < 0)
                return;

            // arguments
            List<string> args = new List<string>();
            int argsBegin = line.IndexOf('(', atIndex);
            // Content line: "(Nick) text", or "(Nick)" followed by a "{ }" block of lines. A
            // nickname containing ')' must be quoted. For `("A)B") hi` the first ')' yields `"A`,
            // which lacks a closing quote, so the name is re-read between the quotes as A)B and
            // the text starts after the next ')'.
            if (argsBegin == 0)
            {
                string nickName = "";
                int argsEnd = line.IndexOf(')', argsBegin);
                if (argsEnd >= 0)
                {
                    nickName = line.Substring(argsBegin + 1, argsEnd - argsBegin - 1).TrimStart();
                    if (nickName.Length > 0 && nickName[0] == '"')
                    {
                        // A name quoted on both ends, such as "Ann", just loses its quotes, and a
                        // lone quote leaves it empty; the branch below handles a name whose
                        // closing quote lies past the first ')'.
                        string tn = nickName.TrimEnd();
                        if (tn.Length > 1 && tn[tn.Length - 1] != '"')
                        {
                            argsEnd = line.IndexOf('"', argsEnd);
                            if (argsEnd > 0)
                            {
                                int s = line.IndexOf('"') + 1;
                                nickName = line.Substring(s, argsEnd - s);
                                argsEnd = line.IndexOf(')', argsEnd);
                            }
                            if (argsEnd < 0)
                            {
                                Debug.Log("Invalid line in script: " + line);
                                return;
                            }
                        } else
                            nickName = tn.Trim('"');
                    }
                }
                // Peeks at the next line. If it is "{", every trimmed line up to "}" becomes its
                // own ContentCommand with this nickname, blank lines included, and i is left on
                // the "}".
                i++;
                if (i < textArray.Length)
                {
                    if (Code(textArray[i]) == "{")
                    {
                        for (++i; i < textArray.Length; ++i)
                        {
                            line = textArray[i].Trim();
                            if (Code(line) == "}")
                                break;
                            // Both a literal backslash-n and "¥n" in the text become the platform
                            // newline.
                            commands.Add(new ContentCommand()
                            {
                                NickName = nickName,
                                Text = line.Replace("\\n", System.Environment.NewLine).Replace("¥n", System.Environment.NewLine)
                            });
                        }
                        return;
                    }
                    // No block follows, so the peeked line is handed back.
                    --i;
                }
                // The text is everything after the ')', with its leading space kept. Without any
                // ')', argsEnd is -1 and the whole line, '(' included, becomes the text.
                commands.Add(new ContentCommand()
                {
                    NickName = nickName,
                    Text = line.Substring(argsEnd + 1).Replace("\\n", System.Environment.NewLine).Replace("¥n", System.Environment.NewLine)
                });
                return;
            }
            else if (argsBegin > 0)
            {
                // LastIndexOf keeps nested parentheses inside the argument list, e.g. "f(g(1), 2)"
                // gives the args "g(1)" and "2". The line is then cut to the command name before
                // the '('.
                int argsEnd = line.LastIndexOf(')');
                if (argsEnd >= 0)
                    ParseArgs(line.Substring(argsBegin + 1, argsEnd - argsBegin - 1), args);
                line = line.Substring(0, argsBegin).TrimEnd();
            }

            // Character Command
            // @aaaa func(x,y,x)
            if (atIndex > 0)
            {
                // Example: "@alice smile(1, 2)" has atIndex 6, so Name is "alice", FuncName is
                // "smile" and Args are "1" and "2".
                commands.Add(new CharacterCommand()
                {
                    Name = line.Substring(1, atIndex - 1),
                    FuncName = line.Substring(atIndex + 1),
                    Args = args
                });
                return;
            }

            if (line.Equals("wait_input"))
            {
                commands.Add(new WaitCommand()
                {
                    WaitForInput = true
                });
                return;
            }

            if (line.Equals("wait"))
            {
                WaitCommand cmd = new WaitCommand();
                // If parsing fails, TryParse leaves Time at 0, so the command waits no time.
                if (args.Count > 0)
                    float.TryParse(args[0], NumberStyles.Float, CultureInfo.InvariantCulture, out cmd.Time);
                commands.Add(cmd);
                return;
            }

            // Without a non-empty first argument, "purchase" falls through and becomes a
            // FuncCommand named "purchase".
            if (line.Equals("purchase") && args.Count > 0 && !string.IsNullOrEmpty(args[0]))
            {
                commands.Add(new PurchaseCommand{ key = args[0]});
                return;
            }

            if (line.Equals("choice_restart"))
            {
                ChoiceRestartCommand cmd = new ChoiceRestartCommand();
                // Walks backward, counting ChoiceEnds so that closed inner blocks are skipped.
                // After Start A, Start B and End B, the end raises ce to 1, Start B lowers it back
                // to 0, and Start A is linked. With no open start, choiceStart stays null.
                int j = commands.Count - 1;
                int ce = 0;
                for (; j >= 0; --j)
                {
                    if (commands[j].GetType() == typeof(ChoiceStartCommand))
                    {
                        if (ce > 0)
                        {
                            --ce;
                            continue;
                        }
                        else
                        {
                            cmd.choiceStart = (ChoiceStartCommand)commands[j];
                            break;
                        }
                    }
                    else if (commands[j].GetType() == typeof(ChoiceEndCommand))
                        ++ce;
                }
                commands.Add(cmd);
                return;
            }

            if (line.Equals("clear"))
            {
                commands.Add(new ClearCommand());
                return;
            }

            if (line.Equals("set_expression"))
            {
                // With no argument the line yields no command at all.
                if (args.Count > 0)
                {
                    commands.Add(new SetExpressionCommand()
                    {
                        Expression = args[0]
                    });
                }
                return;
            }

            // Builds a ConditionStart, then for each branch a ConditionCommand followed by its "{
            // }" body, then one ConditionEnd shared by all branches. The first branch takes
            // args[0] as its expression, or null if there is none. After each body, blank lines
            // are skipped and a line beginning with "else" adds another branch; any other line is
            // given back with --i and ends the block.
            if (line.Equals("if"))
            {
                ConditionStartCommand conditionStart = new ConditionStartCommand();
                commands.Add(conditionStart);
                // Steps back so that the for's ++i lands on the "if" line itself for the first
                // branch.
                --i;
                for(;++i < textArray.Length;)
                {
                    if(conditionStart.conditions.Count==0)
                    {
                        ConditionCommand condition = new ConditionCommand();
                        if (args.Count > 0)
                            condition.Expression = args[0];
                        conditionStart.conditions.Add(condition);
                        commands.Add(condition);
                    }
                    else
                    {
                        line = Code(textArray[i]);
                        if (line.Length == 0)
                            continue;
                        // "else(expr)" or "else if(expr)" takes the text between the first '(' and
                        // the last ')', minus quotes and spaces. A bare "else" gets the expression
                        // "1". Other text after "else" without parentheses leaves the expression
                        // null.
                        if (string.Compare(line, 0, "else", 0, 4) == 0)
                        {
                            ConditionCommand condition = new ConditionCommand();
                            if (line.Length > 4)
                            {
                                argsBegin = line.IndexOf('(');
                                int argsEnd = line.LastIndexOf(')');
                                if(argsBegin>0 && argsEnd> argsBegin)
                                {
                                    ++argsBegin;
                                    condition.Expression = line.Substring(argsBegin, argsEnd - argsBegin).Trim('"').Trim();
                                }
                            }
                            else
                                condition.Expression = "1";
                            conditionStart.conditions.Add(condition);
                            commands.Add(condition);
                        }
                        else
                        {
                            --i;
                            break;
                        }
                    }
                    // A branch without a following "{" ends the whole if block, and the peeked
                    // line is given back.
                    ++i;
                    if (i < textArray.Length)
                    {
                        if (Code(textArray[i]) != "{")
                        {
                            --i;
                            break;
                        }
                    }
                    else
                    {
                        --i;
                        break;
                    }
                    // Body lines are parsed recursively, so nested if and choice blocks become
                    // nested start/end pairs in the same flat list.
                    for (++i; i < textArray.Length; ++i)
                    {
                        if (Code(textArray[i]) == "}")
                            break;
                        ParseCommands(ref i, textArray, ref commands);
                    }
                }
                // Clear is always true here, so the thread resets the scene state on leaving every
                // if block.
                ConditionEndCommand conditionEnd = new ConditionEndCommand()
                {
                    Clear = true
                };
                conditionStart.conditions.ForEach(condition => condition.conditionEnd = conditionEnd);
                conditionStart.conditionEnd = conditionEnd;
                commands.Add(conditionEnd);
                return;
            }

            // A "choice" not followed by a "{" line produces nothing, and the peeked line is given
            // back.
            if (line.Equals("choice"))
            {
                ++i;
                if(i >= textArray.Length || Code(textArray[i]) != "{")
                {
                    --i;
                    return;
                }
                ChoiceStartCommand choiceStart = new ChoiceStartCommand();
                foreach(var a in args)
                {
                    if (a == "objects")
                        choiceStart.useObjects = true;
                }
                commands.Add(choiceStart);
                for(++i;i<textArray.Length;++i)
                {
                    line = textArray[i].Trim();
                    if (Code(line) == "}")
                        break;
                    if (line.Length == 0)
                        continue;
                    // Each non-blank line inside the block is an option; an optional "{ }" on the
                    // next line holds that option's body.
                    ChoiceCommand choice = new ChoiceCommand();

                    // "Go left @if(hasKey)" gives Text "Go left" and Key "hasKey"; without "@if",
                    // the whole trimmed line is the text.
                    int pos = line.IndexOf("@if");
                    if(pos >= 0)
                    {
                        choice.Text = line.Substring(0, pos).Trim();
                        int b = line.IndexOf('(', pos);
                        if(b >= 0)
                        {
                            int e = line.IndexOf(')', b);
                            if(e >= 0)
                                choice.Key = line.Substring(b + 1, e - b - 1).Trim();
                        }
                    }
                    else
                        choice.Text = line;

                    commands.Add(choice);
                    choiceStart.choices.Add(choice);

                    ++i;
                    if (i >= textArray.Length)
                    {
                        --i;
                        continue;
                    }
                    if (Code(textArray[i]) != "{")
                    {
                        --i;
                        continue;
                    }
                    for (++i; i < textArray.Length; ++i)
                    {
                        line = textArray[i].Trim();
                        if (Code(line) == "}")
                            break;
                        ParseCommands(ref i, textArray, ref commands);
                    }
                }
                // All options share this end, so the thread can jump from any option to it.
                ChoiceEndCommand choiceEnd = new ChoiceEndCommand()
                {
                    Clear = true
                };
                choiceStart.choices.ForEach(choice => choice.choiceEnd = choiceEnd);
                choiceStart.choiceEnd = choiceEnd;
                commands.Add(choiceEnd);
                return;
            }

            // Fallback for every other line, including plain text without parentheses, whose whole
            // text becomes Name with empty Args.
            commands.Add(new FuncCommand()
            {
                Name = line,
                Args = args
            });
        }

        static void RemoveMultilineComments(ref string text)
        {
            int a;
            while ((a = text.IndexOf("/*")) >= 0)
            {
                int b = text.IndexOf("*/", a);
                text = text.Remove(a, ((b< 0) ? text.Length : b + 2) - a);
            }
        }

        static void RemoveLineComment(ref string line)
        {
            int a = line.IndexOf("//");
            if (a >= 0)
                line = line.Substring(0, a);
        }

        /// <summary>
        /// Returns the comment-stripped, trimmed line used to recognise the "{", "}" and "else"
        /// markers.
        /// </summary>
        static string Code(string line)
        {
            RemoveLineComment(ref line);
            return line.Trim();
        }
    }
}
