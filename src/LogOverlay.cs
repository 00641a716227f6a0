/*
 * Shows a log entry as an overlay that types its text paragraph by paragraph over a blurred
 * screen. SetContent must run before the object is enabled: it picks the speaker info and splits
 * the content into pages of paragraphs, and OnEnable then fills the header and starts typing.
 * Submit and click only raise a flag that Update consumes; Advance then skips the typing, starts
 * the next paragraph, or closes once the last paragraph has finished. Cancel closes at once.
 */
using System.Collections.Generic;
using RedBlueGames.Tools.TextTyper;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class LogOverlay : MonoBehaviour
{
    public Image avatar;
    public TextMeshProUGUI characterName;
    public TextMeshProUGUI date;
    public TextMeshProUGUI entryType;
    public TextMeshProUGUI heading;
    public TextMeshProUGUI inputHint;

    /// <summary>
    /// Paragraph i of the current page is typed into contentTypers[i], so there must be at least as
    /// many typers as the longest page has paragraphs.
    /// </summary>
    public TextTyper[] contentTypers;
    
    public InputTextData continueTextData;
    public InputTextData doneTextData;
    
    private GameManager _gm;
    private GameUI _gui;

    private string _dateText;
    private CharacterInfo _characterInfo;
    private string _headingText;

    private bool _typingCompleted;
    private bool _logDone;
    /// <summary>
    /// _pageIndex and _paragraphIndex point at the paragraph being typed, and after
    /// HandlePrintCompleted at the next one to type.
    /// </summary>
    private string[][] _pages;
    private int _paragraphIndex;
    private int _pageIndex;
    
    /// <summary>
    /// An unknown character key falls back to _characterInfoFallback: the generic portrait with
    /// empty name and entry type.
    /// </summary>
    private readonly Dictionary<string, CharacterInfo> _characterMapping = new()
    {
        { "beckett",  new CharacterInfo { name = "BT-4 \"Beckett\"", avatarImage = "portrait-beckett", entryType = "Recovered mission buoy"} },
        { "utrien",   new CharacterInfo { name = "Utrien Setain", avatarImage = "portrait-utrien", entryType = "Excavated datalog"} },
        { "ncn",      new CharacterInfo { name = "Neutronitron Corporate News", avatarImage = "portrait-ncn", entryType = "Broadcast archive"} },
        { "tarsk",    new CharacterInfo { name = "Noro Tarsk", avatarImage = "portrait-skwak", entryType = "Skwak post"} },
        { "skwak-ad", new CharacterInfo { name = "Skwak Daily Feed", avatarImage = "portrait-skwak", entryType = "Ancient advertisement"} },
        { "skwak-top", new CharacterInfo { name = "Skwak Daily Feed", avatarImage = "portrait-skwak", entryType = "Top Posts"} },
        { "baas",     new CharacterInfo { name = "BaaStion Personal Biology Associates", avatarImage = "portrait-skwak", entryType = "Ancient advertisement"} },
        { "activists", new CharacterInfo { name = "Intergov Geoquantum Research Panel", avatarImage = "portrait-generic", entryType = "Historical archive"} },
    };

    private readonly CharacterInfo _characterInfoFallback = new() { name = "", avatarImage = "portrait-generic", entryType = "" };

    private void Awake()
    {
        _gm = GameManager.Get();
        _gui = GameUI.Get();

        foreach (var typer in contentTypers)
        {
            typer.PrintCompleted.AddListener(HandlePrintCompleted);
            typer.CharacterPrinted.AddListener(HandleCharacterPrinted);
        }
    }

    private void OnEnable()
    {
        _gui.GetScreenBlur().Blur();
        _gm.input.Subscribe(this);
        foreach (var typer in contentTypers)
        {
            typer.GetComponent<TextMeshProUGUI>().text = "";
        }
        characterName.text = _characterInfo.name;
        avatar.sprite = Resources.Load<Sprite>("UI/" + _characterInfo.avatarImage);
        entryType.text = _characterInfo.entryType;
        date.text = _dateText;
        if (string.IsNullOrWhiteSpace(_headingText))
        {
            heading.gameObject.SetActive(false);
        }
        else
        {
            heading.gameObject.SetActive(true);
            heading.text = _headingText;
        }
        
        _typingCompleted = false;
        contentTypers[_paragraphIndex].TypeText(_pages[_pageIndex][_paragraphIndex].Trim(), 0.01f);
    }

    private void OnDisable()
    {
        _gui.GetScreenBlur().Unblur();
        _gm.input.Unsubscribe(this);
    }

    private void Update()
    {
        // Input callbacks only set _requestAdvance, and consuming it here means at most one
        // advance per frame.
        if (_requestAdvance)
        {
            _requestAdvance = false;
            Advance();
        }
        
        // Rebuilt every frame so the hint follows the current input device; the done text appears
        // once the last paragraph has finished.
        inputHint.text = _logDone ?
            doneTextData.ToTMPString() :
            continueTextData.ToTMPString();
    }

    public void OnSubmit()
    {
        _requestAdvance = true;
    }

    public void OnCancel()
    {
        LevelManager.Get().CloseLogOverlay();
    }

    public void OnClick()
    {
        _requestAdvance = true;
    }

    private bool _requestAdvance;

    public void SetContent(LogEntry entry)
    {
        _characterInfo = _characterMapping.GetValueOrDefault(entry.character, _characterInfoFallback);
        _dateText = entry.date;
        _headingText = entry.heading;
        _pages = LogUtil.SplitLogText(entry.content);
        _pageIndex = 0;
        _paragraphIndex = 0;
        _logDone = false;
    }

    private void AdvanceText()
    {
        if (_typingCompleted)
        {
            _typingCompleted = false;
            // Paragraph 0 means a new page has started, so every typer is cleared first.
            if (_paragraphIndex == 0)
            {
                foreach (var typer in contentTypers)
                {
                    typer.GetComponent<TextMeshProUGUI>().text = "";
                }
            }
            contentTypers[_paragraphIndex].TypeText(_pages[_pageIndex][_paragraphIndex].Trim(), 0.01f);
        }
        else
        {
            // While text is still printing, a press calls Skip on that typer instead of moving on.
            contentTypers[_paragraphIndex].Skip();
        }
    }
    
    private void Advance()
    {
        if (_typingCompleted && _logDone)
        {
            LevelManager.Get().CloseLogOverlay();
        }
        else
        {
            AdvanceText();
        }
    }

    private void HandleCharacterPrinted(string printedCharacter)
    {
        SfxManager.Get().Play("sfxLogTyping", 0f);
    }

    private void HandlePrintCompleted()
    {
        // With pages [[a, b], [c]]: after b the index passes the page end, so page 1, paragraph 0
        // is set and the next press clears the typers and types c. After c, _pageIndex reaches 2
        // and _logDone is set; _paragraphIndex stays past the end, but Advance then closes instead
        // of typing.
        _typingCompleted = true;
        SfxManager.Get().Play("sfxLogSkip", 0f);
        _paragraphIndex++;
        if (_paragraphIndex >= _pages[_pageIndex].Length)
        {
            _pageIndex++;
            if (_pageIndex < _pages.Length)
            {
                _paragraphIndex = 0;
            }
            else
            {
                _logDone = true;
            }
        }
    }
    
    private struct CharacterInfo
    {
        public string name;
        public string avatarImage;
        public string entryType;
    }
}
