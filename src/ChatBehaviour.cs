/*
 * Runs the per-player chat. The owning client's Enter key opens the input field, and Send passes
 * the text to Cmd_SendMessage on the server, which broadcasts RpcHandleMessage to every client's
 * copy of the sender. Each copy shows the text overhead and raises the static _OnChatMessage
 * event, which only the owned instance subscribes to, so that client's chat box collects lines
 * from every player. A separate game-logic feed, filled by target RPCs, fades out after a delay,
 * and a 0.25 s input buffer debounces Enter.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Mirror;

public class ChatBehaviour : NetworkBehaviour
{
    //Object References.
    Player player = null;

    [SerializeField] GameObject _chatCanvasObject = null;
    [SerializeField] GameObject _chatBubble = null;
    [SerializeField] TextMesh _chatTm = null;

    [Header("Chat Box"), SerializeField] CanvasGroup chatTextGroup = null;
    [SerializeField] CanvasGroup _gameLogicGroup = null;
    [SerializeField] Text chatText = null;
    [SerializeField] Text inputPlaceHolderText = null;
    [SerializeField] InputField chatInput = null;
    [SerializeField] int _maxChatboxLines = 6;

    public bool focusedInChat = false;
    public List<string> _chatMessages = new List<string>();
    string lastMessage = string.Empty;
    float textFadeTimer;
    bool hideChat = false;
    bool inputBuffer = false;

    [Header("Game Logic Feed"), SerializeField] Text _gameMessageText = null;
    public List<string> _gameLogicMessages = new List<string>();
    [SerializeField] int _maxGameLogicLines = 6;

    [Header("Chatbox Images"), SerializeField] Image chatBoxBackdrop = null;
    [SerializeField] Image chatBoxInputBackdrop = null;

    [Header("Audio")]
    public AudioSource aSrc = null;

    [SerializeField] AudioClip _loginSfx;
    [SerializeField] AudioClip _focusInputSfx;
    [SerializeField] AudioClip _msgSfx;
    [SerializeField] AudioClip _typeSfx;
    public static ChatBehaviour _current { get; private set; } = null;

    void Awake()
    {
        player = GetComponent<Player>();
        // The canvas stays hidden until Handle_ChatboxParams enables it, which happens only on the
        // local player's object; the bubble is shown through Rpc_DisplayChatBubble.
        _chatCanvasObject.SetActive(false);
        _chatBubble.SetActive(false);

        chatText.text = string.Empty;
        _chatTm.text = string.Empty;
        _gameMessageText.text = string.Empty;
    }

    public override void OnStartAuthority()
    {
        _current = this;
        // Only the owned instance subscribes, so only it turns broadcast chat lines into chat-box
        // entries.
        _OnChatMessage += New_ChatMessage;

        if (_loginSfx) aSrc.PlayOneShot(_loginSfx, 0.55f);

        New_ChatMessage("<b>Welcome to ATLYSS. (version: " + Application.version + ")</b>");
        
        NetworkClient.RegisterHandler<ServerMessage>(OnServerMessage);
    }

    void OnServerMessage(ServerMessage _message)
    {
        string message = "<color=yellow><b>[SERVER]</b>: " + _message.servMsg + "</color>";
        New_ChatMessage(message ?? "");
    }

    void Update() => Handle_ChatboxParams();

    [ClientCallback]
    void Handle_ChatboxParams()
    {
        if (!NetworkClient.active) return;
        if (!isLocalPlayer) return;

        // The bubble commands are sent only when focus changes, by comparing against last frame's
        // focusedInChat before it is updated below.
        if (chatInput.isFocused && !focusedInChat) Cmd_DisplayChatBubble(true);
        if (!chatInput.isFocused && focusedInChat) Cmd_DisplayChatBubble(false);

        focusedInChat = chatInput.isFocused;
        _chatCanvasObject.SetActive(!player._bufferingStatus && !HostConsole._current._isOpen);

        // textFadeTimer starts at 8.5 and falls by 1.35 per second, so the feed holds for about
        // 6.3 seconds before fading; it never fades while the chat input is focused.
        if (textFadeTimer > 0) textFadeTimer -= 1.35f * Time.deltaTime;
        if (textFadeTimer <= 0 && !focusedInChat)
        {
            textFadeTimer = 0;
            _gameLogicGroup.alpha = Mathf.Lerp(_gameLogicGroup.alpha, 0, 6.5f * Time.deltaTime);
        }

        if (!focusedInChat) inputPlaceHolderText.text = "Press enter to chat...";

        ChatInputManage();
    }

    void ChatInputManage()
    {
        if (inputBuffer) return;
        // Up arrow restores the last submitted text, including text that Send dropped for
        // containing angle brackets.
        if (focusedInChat && Input.GetKeyDown(KeyCode.UpArrow)) chatInput.text = lastMessage;

        if (Input.GetKeyDown(KeyCode.Return))
        {
            hideChat = false;
            if (!focusedInChat)
            {
                if (_focusInputSfx) aSrc.PlayOneShot(_focusInputSfx, 0.55f);
                chatInput.ActivateInputField();
            }
            else
            {
                chatInput.DeactivateInputField();
                EventSystem.current.SetSelectedGameObject(null);
            }

            // Further Return presses in the next 0.25 s are ignored, and a new call restarts that
            // delay.
            Buffer_InputField();
        }
    }

    void Buffer_InputField()
    {
        inputBuffer = true;
        if (IsInvoking("Reset_InputBuffer")) CancelInvoke("Reset_InputBuffer");
        Invoke("Reset_InputBuffer", 0.25f);
    }

    public void Hide_Chat()
    {
        if (chatTextGroup.alpha == 0) chatTextGroup.alpha = 1;
        else chatTextGroup.alpha = 0;
    }

    [Command]
    void Cmd_DisplayChatBubble(bool _isTrue) => Rpc_DisplayChatBubble(_isTrue);

    [ClientRpc]
    void Rpc_DisplayChatBubble(bool _isTrue) => _chatBubble.SetActive(_isTrue);

    [ClientCallback]
    public void Play_TypeSfx()
    {
        if (!NetworkClient.active) return;
        if (_typeSfx) aSrc.PlayOneShot(_typeSfx, 0.45f);
    }

    [ClientCallback]
    void Reset_InputBuffer()
    {
        if (!NetworkClient.active) return;
        inputBuffer = false;
    }

    void New_ChatMessage(string _message)
    {
        if (chatText == null) return;
        // At most _maxChatboxLines entries are kept: with the default 6, a seventh message drops
        // the oldest before it is added.
        if (_chatMessages.Count == _maxChatboxLines) _chatMessages.RemoveAt(0);
        _chatMessages.Add(_message);

        chatText.text = string.Empty;
        // The text is rebuilt from the whole list each time, so every line, the first included, is
        // preceded by a newline.
        foreach (string message in _chatMessages) chatText.text += "\n" + message;
        if (_msgSfx) aSrc.PlayOneShot(_msgSfx, 0.95f);
    }

    [TargetRpc]
    public void Target_GameLogicMessaage(string _message)
    {
        if (player._bufferingStatus) return;
        if (_gameMessageText == null) return;

        if (_gameLogicMessages.Count >= _maxGameLogicLines)
            _gameLogicMessages.RemoveAt(0);

        _gameLogicMessages.Add(_message);
        _gameMessageText.text = string.Empty;
        foreach (string message in _gameLogicMessages)
            _gameMessageText.text += "\n" + message;

        _gameLogicGroup.alpha = 1;
        // Each new message makes the feed fully visible again and restarts the fade countdown.
        textFadeTimer = 8.5f;
    }

    [TargetRpc]
    public void Target_RecieveMessage(string _message) => New_ChatMessage("<color=yellow>" + _message + "</color>");

    [ClientCallback]
    public void Send(string message)
    {
        if (!NetworkClient.active) return;
        if (!Input.GetKeyDown(KeyCode.Return)) return;

        if (!string.IsNullOrWhiteSpace(message))
        {
            EventSystem.current.SetSelectedGameObject(null);
            lastMessage = message;
            // Text containing < or > is dropped, so no rich-text tags typed by the player reach
            // the chat or the overhead text; the field is still cleared and closed.
            if (message.Contains('<') || message.Contains('>')) message = string.Empty;
            if (message != string.Empty) Cmd_SendMessage(message);
            Cmd_DisplayChatBubble(false);
            chatInput.text = string.Empty;
            focusedInChat = false;
            // Keeps ChatInputManage from acting on Return for 0.25 s after a send, the same way
            // Buffer_InputField does.
            inputBuffer = true;

            if (IsInvoking("Reset_InputBuffer")) CancelInvoke("Reset_InputBuffer");
            Invoke("Reset_InputBuffer", 0.25f);
        }
    }

    [Command]
    public void Cmd_SendMessage(string _message)
    {
        // The bracket check is repeated here because this runs on the server with whatever string
        // the client sent.
        if (_message.Contains('<') || _message.Contains('>')) _message = string.Empty;
        if (_message == string.Empty) return;

        string _newMessageOverHead = "<color=yellow>" + _message + "</color>";
        RpcHandleMessage(_newMessageOverHead);

        // With nickname Fox and text hi, the host console logs Fox: hi, while each client's chat
        // line becomes Fox: <color=yellow>hi</color>, built in RpcHandleMessage.
        string _newmessage = player._nickname + ": " + _message;
        HostConsole._current.New_LogMessage(_newmessage ?? "");
    }

    [ClientRpc]
    void RpcHandleMessage(string message)
    {
        _chatTm.text = message;
        _OnChatMessage?.Invoke(player._nickname + ": " + message);
        // Restarting the timer keeps the overhead text up until 3.5 s after the newest message
        // arrives.
        if (IsInvoking("Hide_TmChatMessage")) CancelInvoke("Hide_TmChatMessage");
        Invoke("Hide_TmChatMessage", 3.5f);
    }

    void Hide_TmChatMessage() => _chatTm.text = string.Empty;

    [ClientCallback]
    void OnDestroy()
    {
        if (!NetworkClient.active) return;
        if (!hasAuthority) return;
        // Matches the subscription made in OnStartAuthority, so the static event holds no
        // reference to a destroyed instance.
        _OnChatMessage -= New_ChatMessage;
    }

    private static event Action<string> _OnChatMessage; //Static event.
}
