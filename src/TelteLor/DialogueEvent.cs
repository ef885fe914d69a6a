/*
 * Queues dialogue-like actions and plays them one at a time: NPC dialogue, object dialogue, global
 * messages, speech bubbles, multiple-choice questions and arbitrary callbacks. The Add methods
 * only enqueue, and nothing appears until Update runs. Update dequeues and plays at most one event
 * per call, and only when no menu is open and the player can move. A queued event therefore waits
 * while a menu, such as a dialogue box opened by an earlier event, is still on screen.
 */
using Microsoft.Xna.Framework;
using StardewValley;
using System;
using System.Collections.Generic;
using System.Linq;

namespace TelteLor
{
    public static class DialogueEvent
    {
        static Queue<E> events = new Queue<E>();

        /// <summary>
        /// The empty default Play is only a fallback. Each nested class declares a public Play with
        /// the same signature, which implicitly implements this member, so calls made through E
        /// reach the class's own version.
        /// </summary>
        internal interface E
        {
            public void Play()
            {

            }
        }
        internal class E_Dialogue : E
        {
            public NPC npc;
            public string msg;
            public void Play()
            {
                Game1.DrawDialogue(new Dialogue(npc, "", msg));
            }
        }
        internal class E_ObjectDialogue : E
        {
            public string msg;
            public void Play()
            {
                Game1.drawObjectDialogue(msg);
            }
        }

        internal class E_GlobalMessage : E
        {
            public string msg;
            public void Play()
            {
                Game1.showGlobalMessage(msg);
            }
        }
        internal class E_Bubble : E
        {
            public NPC npc = null;
            public string msg;
            public void Play()
            {
                npc.showTextAboveHead(msg);
            }
        }
        internal class P_Question : E
        {
            public NPC npc = null;
            public string msg;
            /// <summary>
            /// Each key becomes the response key handed back to the callback, and each value
            /// becomes the text shown. Responses appear in the dictionary's enumeration order.
            /// </summary>
            public Dictionary<string, string> options = new Dictionary<string, string>();
            public Action<NPC, string> callback;
            public void Play()
            {
                var res = new List<Response>();
                foreach (var option in options)
                    res.Add(new Response(option.Key, option.Value));
                // The question opens in the player's current location, and the game calls Callback
                // once an answer is chosen.
                Game1.currentLocation.createQuestionDialogue(msg, res.ToArray(), Callback, npc);
            }

            /// <summary>
            /// Adapts the game's answer handler, which supplies the answering farmer, to the
            /// caller's callback, which instead receives the NPC stored with this question and the
            /// chosen key.
            /// </summary>
            void Callback(Farmer farmer, string answerKey)
            {
                callback?.Invoke(npc, answerKey);
            }
        }
        internal class P_Action : E
        {
            public Action action;
            public void Play()
            {
                action?.Invoke();
            }
        }

        /// <summary>
        /// Returns true only when an event was dequeued and played, so a caller can tell whether
        /// this call consumed one.
        /// </summary>
        public static bool Update()
        {
            if (Game1.activeClickableMenu != null)
                return false;
            if (!Game1.player.CanMove)
                return false;
            if (events.Count > 0)
            {
                events.Dequeue().Play();
                return true;
            }
            return false;
        }

        public static void AddDialogue(NPC npc, string msg)
        {
            events.Enqueue(new E_Dialogue() { npc = npc, msg = msg });
        }

        public static void AddObjectDialogue(string msg)
        {
            events.Enqueue(new E_ObjectDialogue() { msg = msg });
        }

        public static void AddBubble(NPC npc, string msg)
        {
            events.Enqueue(new E_Bubble() { npc = npc, msg = msg });
        }

        public static void AddGlobalMessage(string msg)
        {
            events.Enqueue(new E_GlobalMessage() { msg = msg });
        }

        public static void AddQuestion(NPC npc, string msg, Dictionary<string, string> options, Action<NPC, string> callback)
        {
            events.Enqueue(new P_Question() { npc = npc, msg = msg, options = options, callback = callback });
        }

        public static void AddAction(Action action)
        {
            events.Enqueue(new P_Action() { action = action });
        }
    }
}
