// Stand-in for RedBlueGames.Tools.TextTyper (the TextTyper component). It prints at once: TypeText
// writes the whole text into the TMP_Text on the same GameObject, raises CharacterPrinted once per
// character, then raises PrintCompleted, all inside the TypeText call (so IsTyping is false again
// when TypeText returns, and Skip has nothing left to finish). printDelay is ignored.
using UnityEngine;
using UnityEngine.Events;
using TMPro;

namespace RedBlueGames.Tools.TextTyper
{
    public class TextTyper : MonoBehaviour
    {
        public class CharacterPrintedEvent : UnityEvent<string>
        {
        }

        private readonly UnityEvent printCompleted = new UnityEvent();
        private readonly CharacterPrintedEvent characterPrinted = new CharacterPrintedEvent();
        private string pendingText;

        public UnityEvent PrintCompleted => printCompleted;
        public CharacterPrintedEvent CharacterPrinted => characterPrinted;
        public bool IsTyping { get; private set; }

        public void TypeText(string text, float printDelay = -1)
        {
            pendingText = text ?? "";
            IsTyping = true;
            Finish();
        }

        /// <summary>Finishes the text being typed, if any, and raises PrintCompleted.</summary>
        public void Skip()
        {
            if (IsTyping)
            {
                Finish();
            }
        }

        private void Finish()
        {
            string text = pendingText;
            TMP_Text target = GetComponent<TMP_Text>();
            if (target != null)
            {
                target.text = text;
            }
            foreach (char c in text)
            {
                characterPrinted.Invoke(c.ToString());
            }
            IsTyping = false;
            printCompleted.Invoke();
        }
    }
}
