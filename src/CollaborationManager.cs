/*
 * Runs one shared editing session. host() serves the loaded file, and join() connects to a host
 * either directly or through the game server relay. Every local edit becomes a message that names
 * parts, steps and models by random integer ids, and other builders' messages are applied to the
 * same file. Network callbacks only queue work; Update drains the queues on the main thread. There
 * the host checks, applies and relays each message, and a client applies the others' messages and
 * undoes its own when the host sends one back refused. Close clears all ids, builder lists and
 * undo records.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;

/// <summary>
/// "Build together": one builder hosts the model he works on (CollaborationServer, and the game
/// server relay for builders outside his network), others join it (CollaborationClient). Every
/// change that BelleMexWrapper makes to the target file is sent as a message; the host passes each
/// message on to all builders, and each builder applies the messages of the others to his copy.
/// Parts, steps and models are named in messages by ids that both sides give them in the same order.
/// Messages arrive on network threads and are applied on the main thread, in Update.
/// </summary>
public class CollaborationManager : MonoBehaviour
{
    public delegate void VoidDelegate();
    public delegate void ChatDelegate(Collaboration_Chat msg);

    /// <summary>
    /// Set in Awake, and cleared in OnDestroy only if it still points at this instance.
    /// </summary>
    public static CollaborationManager current;

    /// <summary>
    /// The game server relay; a setting (STUDIO_GAME_SERVER_IP, STUDIO_GAME_SERVER_PORT) points it at a machine.
    /// </summary>
    public static string GameServerIP = Environment.GetEnvironmentVariable("STUDIO_GAME_SERVER_IP") ?? "127.0.0.1";
    /// <summary>
    /// Read once when the type is initialised; 6020 is used when the variable is unset.
    /// </summary>
    public static int GameServerPort = int.Parse(Environment.GetEnvironmentVariable("STUDIO_GAME_SERVER_PORT") ?? "6020");

    public VoidDelegate onClosed;
    public VoidDelegate onJoinOrLeaveBuilder;
    public VoidDelegate onConnectionStateChanged;
    public ChatDelegate onReceiveChatMsg;

    /// <summary>
    /// Maps builder ids to display names, this builder's included. The order of its keys also
    /// decides each builder's colour.
    /// </summary>
    public Dictionary<string, string> idToBuilderNameDic = new Dictionary<string, string>();
    /// <summary>
    /// Holds each other builder's current selection. Each SelectingBricks message replaces it
    /// whole, and the host reads it to refuse deletions.
    /// </summary>
    public Dictionary<string, List<LDrawPart>> selectingBricksByBuilders = new Dictionary<string, List<LDrawPart>>();
    public List<Collaboration_Chat> chatMsgList = new List<Collaboration_Chat>();

    /// <summary>
    /// Eight colours, reused in turn; see getColorForClientByID.
    /// </summary>
    static readonly Color[] builderColors = {
        new Color(0.9f, 0.2f, 0.2f), new Color(0.2f, 0.6f, 0.9f), new Color(0.2f, 0.8f, 0.3f), new Color(0.9f, 0.7f, 0.1f),
        new Color(0.7f, 0.3f, 0.9f), new Color(0.1f, 0.8f, 0.8f), new Color(0.9f, 0.4f, 0.7f), new Color(0.6f, 0.4f, 0.2f)
    };

    LDrawFile targetFile;
    bool isHost;
    bool connected;
    CollaborationServer server;
    CollaborationClient client;

    /// <summary>
    /// Filled on network threads and emptied in Update. Its lock also guards disconnectedQueue.
    /// </summary>
    readonly Queue<Collaboration_MessageW> receivedQueue = new Queue<Collaboration_MessageW>();
    readonly Queue<CollaborationClientHandler> disconnectedQueue = new Queue<CollaborationClientHandler>();
    /// <summary>
    /// Host only: records which connection belongs to which builder, so a dropped connection can be
    /// announced as that builder leaving.
    /// </summary>
    readonly Dictionary<CollaborationClientHandler, string> handlerToId = new Dictionary<CollaborationClientHandler, string>();

    // Ids of the target file's parts, steps and models, one numbering for all three.
    readonly Dictionary<int, object> uidToObject = new Dictionary<int, object>();
    /// <summary>
    /// The reverse of uidToObject; setUid and forget change the two maps together.
    /// </summary>
    readonly Dictionary<object, int> objectToUid = new Dictionary<object, int>();

    /// <summary>
    /// Undo actions for this builder's sent changes, keyed by msgUID and kept until the host echoes
    /// the message back.
    /// </summary>
    readonly Dictionary<int, List<IUndoAction>> undoActionsByMsg = new Dictionary<int, List<IUndoAction>>();
    /// <summary>
    /// The parts each other builder has entered for editing, taken from EditSubModel, EditAssembly
    /// and EditFlexibleElement messages.
    /// </summary>
    readonly Dictionary<string, List<LDrawPart>> editingPathByBuilders = new Dictionary<string, List<LDrawPart>>();
    readonly System.Random random = new System.Random();
    /// <summary>
    /// The selection last sent, compared as a set each frame so that only changes go out.
    /// </summary>
    HashSet<LDrawPart> lastSentSelection = new HashSet<LDrawPart>();
    /// <summary>
    /// Increases with every sent message and is never reset, so this builder's msgUIDs stay
    /// distinct.
    /// </summary>
    int msgCounter;

    /// <summary>
    /// The file being built together; null when no session is open.
    /// </summary>
    public LDrawFile TargetFile
    {
        get { return targetFile; }
    }

    public bool isConnected
    {
        get { return connected; }
    }

    /// <summary>
    /// This builder's id in the session: his user id, or this machine's when he is not signed in.
    /// </summary>
    public string myId;

    void Awake()
    {
        current = this;
        // Read once in Awake; signing in later does not change the id.
        myId = PriviNexManager.Instance.UserId;
        if (string.IsNullOrEmpty(myId))
            myId = SystemInfo.deviceUniqueIdentifier;
    }

    void OnDestroy()
    {
        // Close sends a leave message when this builder is a connected client, then stops the
        // network objects.
        Close();
        if (current == this)
            current = null;
    }

    /// <summary>
    /// Hash of a text under a key, as hex; passwords travel and are kept only in this form.
    /// </summary>
    public static string Encrypt(string text, string key)
    {
        // HMAC-SHA256 keyed with the key's UTF-8 bytes; a null key or text counts as empty. The
        // 32-byte result becomes 64 lowercase hex digits.
        using (HMACSHA256 hmac = new HMACSHA256(Encoding.UTF8.GetBytes(key ?? "")))
        {
            byte[] hash = hmac.ComputeHash(Encoding.UTF8.GetBytes(text ?? ""));
            StringBuilder sb = new StringBuilder();
            foreach (byte b in hash)
                sb.Append(b.ToString("x2"));
            return sb.ToString();
        }
    }

    public string getExternalIPAddress()
    {
        foreach (IPAddress address in Dns.GetHostAddresses(Dns.GetHostName()))
        {
            if (address.AddressFamily == AddressFamily.InterNetwork && !IPAddress.IsLoopback(address))
                return address.ToString();
        }
        return IPAddress.Loopback.ToString();
    }

    public Color getColorForClientByID(string id)
    {
        // The position of id in the dictionary's key order; an unknown id ends at Count. For
        // example, index 9 gives colour 9 % 8 = 1.
        int index = 0;
        foreach (string key in idToBuilderNameDic.Keys)
        {
            if (key == id)
                break;
            index++;
        }
        return builderColors[index % builderColors.Length];
    }

    #region Session

    /// <summary>
    /// Hosts the loaded file on the given port, registered with the game server under this builder's id.
    /// </summary>
    public void host(int port, string pwd)
    {
        // Closes any earlier session first, so its sockets and ids never mix with the new one.
        Close();

        targetFile = BelleMex.Instance.LoadedFile;
        isHost = true;
        // Ids are given before the server starts, so the first welcome already carries them.
        indexFile(targetFile, null);

        server = new CollaborationServer();
        server.onReceiveMsg = enqueueMessage;
        server.onDisconnected = enqueueDisconnected;
        // The password is hashed with itself as key, the same form that join sends through the
        // game server.
        server.setUpServer(port, Encrypt(pwd, pwd));

        idToBuilderNameDic[myId] = builderName();
        // The host counts as connected at once; a client counts as connected only when the model
        // arrives in applyLoadModel.
        setConnected(true);
    }

    /// <summary>
    /// Joins a host on the local network by address.
    /// </summary>
    public void join(string ipAddr, int port)
    {
        Close();
        client = newClient();
        client.connectTo(ipAddr, port);
        // The hello is the first message; the host answers it with the whole model and the builder
        // list.
        sendHello();
    }

    /// <summary>
    /// Joins a host through the game server; the server refuses a wrong password.
    /// </summary>
    public void join(string hostname, string pwd)
    {
        Close();
        client = newClient();
        client.connectTo(hostname, Encrypt(pwd, pwd));
        sendHello();
    }

    CollaborationClient newClient()
    {
        // A client never applies messages as host, even after an earlier hosted session.
        isHost = false;
        CollaborationClient newClient = new CollaborationClient();
        newClient.onReceiveMsg = enqueueMessage;
        newClient.onDisconnected = enqueueDisconnected;
        return newClient;
    }

    void sendHello()
    {
        Collaboration_JoinABuilder msg = new Collaboration_JoinABuilder();
        msg.builderName = builderName();
        send(msg);
    }

    string builderName()
    {
        string name = PriviNexManager.Instance.UserName;
        return string.IsNullOrEmpty(name) ? myId : name;
    }

    public void Close()
    {
        // With nothing open, returns without firing onClosed.
        if (server == null && client == null && targetFile == null)
            return;

        // Only a connected client announces that it is leaving; the host sends no leave message
        // here.
        if (connected && !isHost)
        {
            Collaboration_LeaveABuilder msg = new Collaboration_LeaveABuilder();
            msg.builderId = myId;
            msg.initiatorId = myId;
            // Must be sent before client.terminate below.
            client.sendToServerImmediate(msg);
        }

        if (server != null)
            server.terminate();
        if (client != null)
            client.terminate();
        server = null;
        client = null;

        // targetFile is cleared first, and then the tab is told that the closed file is no longer
        // shared.
        LDrawFile closedFile = targetFile;
        targetFile = null;
        if (closedFile != null && Tabbar.Current != null)
            Tabbar.Current.UpdateTabbarItemForCollaboration(closedFile, false);

        idToBuilderNameDic.Clear();
        selectingBricksByBuilders.Clear();
        editingPathByBuilders.Clear();
        chatMsgList.Clear();
        handlerToId.Clear();
        undoActionsByMsg.Clear();
        clearIds();

        // Fires onConnectionStateChanged only if the session had been connected.
        setConnected(false);

        if (onClosed != null)
            onClosed();
    }

    void setConnected(bool value)
    {
        // An unchanged value fires nothing, so repeated calls have no effect.
        if (connected == value)
            return;

        connected = value;
        if (connected)
        {
            if (Tabbar.Current != null && targetFile != null)
                Tabbar.Current.UpdateTabbarItemForCollaboration(targetFile, true);
            // Opens the chat icon unless the icon or the chat window is already shown.
            if (ChatPopUpIcon.current == null && ChatWindow.current == null)
                ChatPopUpIcon.Instantiate();
        }

        if (onConnectionStateChanged != null)
            onConnectionStateChanged();
    }

    void enqueueMessage(Collaboration_MessageW msg)
    {
        // Runs on a network thread and only enqueues, because the file and the UI are changed on
        // the main thread in Update.
        lock (receivedQueue)
        {
            receivedQueue.Enqueue(msg);
        }
    }

    void enqueueDisconnected(CollaborationClientHandler handler)
    {
        // Takes the same lock as the message queue, so Update reads both queues under one lock.
        lock (receivedQueue)
        {
            disconnectedQueue.Enqueue(handler);
        }
    }

    void Update()
    {
        // Each pass takes one item under the lock and handles it outside, so network threads are
        // not held up while a message is applied. Messages are handled before disconnections.
        while (true)
        {
            Collaboration_MessageW msg = null;
            CollaborationClientHandler lost = null;
            lock (receivedQueue)
            {
                if (receivedQueue.Count > 0)
                    msg = receivedQueue.Dequeue();
                else if (disconnectedQueue.Count > 0)
                    lost = disconnectedQueue.Dequeue();
            }

            if (msg != null)
                receive(msg);
            else if (lost != null)
                handleDisconnected(lost);
            else
                break;
        }

        // Runs after all received messages, so a selection made this frame goes out once.
        sendSelectionIfChanged();
    }

    void handleDisconnected(CollaborationClientHandler handler)
    {
        // A client that loses its connection has lost the host, so the whole session closes.
        if (!isHost)
        {
            Close();
            return;
        }

        string id;
        // Only builders who said hello are known; an unknown connection is dropped without any
        // message.
        if (handlerToId.TryGetValue(handler, out id))
        {
            handlerToId.Remove(handler);
            Collaboration_LeaveABuilder msg = new Collaboration_LeaveABuilder();
            msg.builderId = id;
            msg.initiatorId = id;
            // The host applies the leave itself and tells everyone, as if the builder had sent it.
            applyLeave(msg);
            server.sendToAll(msg);
        }
    }

    #endregion

    #region Ids

    void clearIds()
    {
        uidToObject.Clear();
        objectToUid.Clear();
    }

    int getUid(object obj)
    {
        int uid;
        // Objects get an id lazily, on first use.
        if (!objectToUid.TryGetValue(obj, out uid))
        {
            do
            {
                // Random in 1 to int.MaxValue - 1, so 0 stays free to mean "no step"; drawn again
                // if the id is already taken.
                uid = random.Next(1, int.MaxValue);
            } while (uidToObject.ContainsKey(uid));
            setUid(obj, uid);
        }
        return uid;
    }

    void setUid(object obj, int uid)
    {
        // Used to adopt ids chosen by another builder, so that both sides name the same object the
        // same way.
        uidToObject[uid] = obj;
        objectToUid[obj] = uid;
    }

    /// <summary>
    /// The part, step or model of an id; null when there is none of that kind.
    /// </summary>
    T find<T>(int uid) where T : class
    {
        // An unknown id and an object of the wrong kind both give null through the as cast.
        object obj;
        uidToObject.TryGetValue(uid, out obj);
        return obj as T;
    }

    List<LDrawPart> findParts(int[] uids)
    {
        // Unknown ids are skipped, so the result can be shorter than uids.
        List<LDrawPart> parts = new List<LDrawPart>();
        foreach (int uid in uids)
        {
            LDrawPart part = find<LDrawPart>(uid);
            if (part != null)
                parts.Add(part);
        }
        return parts;
    }

    List<LDrawStep> findSteps(int[] uids)
    {
        List<LDrawStep> steps = new List<LDrawStep>();
        foreach (int uid in uids)
        {
            LDrawStep step = find<LDrawStep>(uid);
            if (step != null)
                steps.Add(step);
        }
        return steps;
    }

    /// <summary>
    /// Gives ids to the file's models, steps and parts in the order they stand, taking them from
    /// datas where given (datas are the host's, in the same order).
    /// </summary>
    void indexFile(LDrawFile file, Collaboration_ModelData[] datas)
    {
        // Models are paired with datas by position; a null datas, or a model beyond its end, gets
        // fresh random ids.
        for (int m = 0; m < file.SubModels.Count; m++)
            indexModel(file.SubModels[m], datas != null && m < datas.Length ? datas[m] : null);
    }

    Collaboration_ModelData indexModel(LDrawModel model, Collaboration_ModelData data)
    {
        // Adopting the given id first makes getUid below return it instead of drawing a new one.
        if (data != null)
            setUid(model, data.uid);

        Collaboration_ModelData result = new Collaboration_ModelData();
        result.uid = getUid(model);
        result.fileName = model.FileName;
        result.steps = new Collaboration_StepData[model.Steps.Count];

        for (int s = 0; s < model.Steps.Count; s++)
        {
            LDrawStep step = model.Steps[s];
            // Steps and parts are paired with the data by position, so both files must list them
            // in the same order.
            Collaboration_StepData stepData = data != null && data.steps != null && s < data.steps.Length ? data.steps[s] : null;
            if (stepData != null)
                setUid(step, stepData.uid);

            List<LDrawPart> parts = step.SubParts;
            result.steps[s] = new Collaboration_StepData();
            result.steps[s].uid = getUid(step);
            result.steps[s].partUids = new int[parts.Count];
            for (int p = 0; p < parts.Count; p++)
            {
                if (stepData != null && stepData.partUids != null && p < stepData.partUids.Length)
                    setUid(parts[p], stepData.partUids[p]);
                // Returns the adopted or existing id. With no data, each part keeps an id it
                // already had or gets a new random one.
                result.steps[s].partUids[p] = getUid(parts[p]);
            }
        }
        return result;
    }

    Collaboration_PartData toPartData(LDrawPart part)
    {
        Collaboration_PartData data = new Collaboration_PartData();
        data.uid = getUid(part);
        data.partName = part.PartName;
        data.colorCode = part.ColorCode;
        data.transformMatrix = new Collaboration_Matrix4x4(part.TransformMatrix);
        // A part counts as a submodel reference only when its model is a submodel; luid then names
        // that model.
        data.isSubModel = part.Model != null && part.Model.IsSubModel;
        if (data.isSubModel)
            data.luid = getUid(part.Model);
        // 0 means the part has no step, and the receiver then uses the active model's last step.
        data.parentStepUid = part.ParentStep != null ? getUid(part.ParentStep) : 0;
        return data;
    }

    LDrawPart fromPartData(Collaboration_PartData data)
    {
        LDrawPart part = new LDrawPart(data.partName);
        part.ColorCode = data.colorCode;
        part.TransformMatrix = data.transformMatrix.getMatrix4x4();
        // The new part adopts the sender's id before it is added anywhere.
        setUid(part, data.uid);

        LDrawModel subModel = data.isSubModel ? find<LDrawModel>(data.luid) : null;
        // Linked only when the named model is known here.
        if (subModel != null)
            BelleMex.Instance.linkAPartToSubModel(part, subModel);
        return part;
    }

    LDrawStep stepForPart(Collaboration_PartData data)
    {
        // An unknown step id, or 0, falls back to the active model's last step.
        return find<LDrawStep>(data.parentStepUid) ?? targetFile.ActiveModel.LastStep;
    }

    #endregion

    #region Sending

    void send(Collaboration_MessageA msg)
    {
        // Every outgoing message is stamped with this builder's id, which lets receivers drop or
        // undo their own echoes.
        msg.initiatorId = myId;
        msg.msgUID = ++msgCounter;

        // The host sends straight to all clients; a client sends only to the host, which applies
        // and relays the message.
        if (server != null)
            server.sendToAll(msg);
        else if (client != null)
            client.sendToServer(msg);
    }

    public void sendChatMessage(string text)
    {
        Collaboration_Chat msg = new Collaboration_Chat();
        msg.builderName = builderName();
        msg.chatString = text;
        send(msg);
        // Shown locally at once, because receive drops the relayed copy of one's own message.
        applyChat(msg);
    }

    public void addBrick(LDrawPart part)
    {
        addBricks(new List<LDrawPart> { part });
    }

    public void addBricks(List<LDrawPart> partList)
    {
        Collaboration_AddBricks msg = new Collaboration_AddBricks();
        msg.parts = partList.ConvertAll(toPartData).ToArray();
        send(msg);
    }

    public void insertBrick(LDrawPart part)
    {
        Collaboration_InsertBrick msg = new Collaboration_InsertBrick();
        msg.part = toPartData(part);
        // The part's position among its step's primitives, or 0 when it has no step.
        msg.index = part.ParentStep != null ? part.ParentStep.SubPrimitives.IndexOf(part) : 0;
        send(msg);
    }

    public Collaboration_MessageA deleteBrick(LDrawPart part, IUndoAction action)
    {
        return deleteBricks(new List<LDrawPart> { part }, action);
    }

    public Collaboration_MessageA deleteBricks(List<LDrawPart> partList, IUndoAction action)
    {
        Collaboration_DeleteBricks msg = new Collaboration_DeleteBricks();
        msg.uid = partList.ConvertAll(item => getUid(item)).ToArray();
        send(msg);
        // The undo is filed under the msgUID that send just set, so it can run if the host refuses
        // the change.
        if (action != null)
            AddUndoAction(msg, action);
        return msg;
    }

    /// <summary>
    /// Keeps what undoes a sent change, for when the host refuses it.
    /// </summary>
    public void AddUndoAction(Collaboration_MessageA msg, IUndoAction action)
    {
        List<IUndoAction> actions;
        if (!undoActionsByMsg.TryGetValue(msg.msgUID, out actions))
        {
            actions = new List<IUndoAction>();
            undoActionsByMsg.Add(msg.msgUID, actions);
        }
        actions.Add(action);
    }

    public void insertStep(LDrawStep step)
    {
        Collaboration_InsertStep msg = new Collaboration_InsertStep();
        msg.uid = getUid(step);
        msg.parentModelUid = getUid(step.ParentModel);
        // The step's index in its model, so other builders insert it at the same place.
        msg.index = step.ParentModel.Steps.IndexOf(step);
        send(msg);
    }

    public void deleteSteps(ICollection<LDrawStep> steps)
    {
        Collaboration_DeleteSteps msg = new Collaboration_DeleteSteps();
        // Copied to a list only for the conversion; the collection's enumeration order sets the
        // order of the ids.
        msg.uids = new List<LDrawStep>(steps).ConvertAll(step => getUid(step)).ToArray();
        send(msg);
    }

    public void mergeSteps(List<LDrawStep> stepList)
    {
        Collaboration_MergeSteps msg = new Collaboration_MergeSteps();
        msg.guid = stepList.ConvertAll(item => getUid(item)).ToArray();
        send(msg);
    }

    public void updateBricksTransform(List<LDrawPart> partList)
    {
        Collaboration_TransformUpdatedBricks msg = new Collaboration_TransformUpdatedBricks();
        // uids and newTransforms are parallel arrays: entry i of each belongs to the same part.
        msg.uids = partList.ConvertAll(item => getUid(item)).ToArray();
        msg.newTransforms = partList.ConvertAll(part => new Collaboration_Matrix4x4(part.TransformMatrix)).ToArray();
        send(msg);
    }

    public void updateStepInfo(LDrawStep step, List<LDrawPart> partList)
    {
        Collaboration_UpdateStepInfo msg = new Collaboration_UpdateStepInfo();
        msg.stepGuid = getUid(step);
        msg.partGuids = partList.ConvertAll(item => getUid(item)).ToArray();
        send(msg);
    }

    public void changeBricksColor(List<LDrawPart> partList, int colorCode)
    {
        Collaboration_ChangeBricksColor msg = new Collaboration_ChangeBricksColor();
        msg.uids = partList.ConvertAll(item => getUid(item)).ToArray();
        msg.colorCode = colorCode;
        send(msg);
    }

    public void renameSubModel(LDrawModel model, string newName)
    {
        Collaboration_RenameSubModel msg = new Collaboration_RenameSubModel();
        msg.modelGuid = getUid(model);
        msg.newModelName = newName;
        send(msg);
    }

    public void linkSubModel(LDrawPart part, LDrawModel model)
    {
        Collaboration_LinkSubModel msg = new Collaboration_LinkSubModel();
        msg.partUid = getUid(part);
        msg.newModelUid = getUid(model);
        msg.newModelFileName = model.FileName;
        send(msg);
    }

    public void unlinkSubModel(LDrawPart part, LDrawModel oldModel, LDrawModel newModel)
    {
        Collaboration_UnLinkSubModel msg = new Collaboration_UnLinkSubModel();
        msg.partGuid = getUid(part);
        msg.newModelData = modelData(newModel);
        send(msg);
    }

    Collaboration_ModelData modelData(LDrawModel model)
    {
        // Indexes the model's steps and parts so the receiver can adopt the same ids, then adds
        // the model's text.
        Collaboration_ModelData data = indexModel(model, null);
        data.contents = model.write(false);
        return data;
    }

    public void editSubModel(List<LDrawPart> partPath)
    {
        Collaboration_EditSubModel msg = new Collaboration_EditSubModel();
        msg.guids = partPath.ConvertAll(item => getUid(item)).ToArray();
        send(msg);
    }

    public void editSubModelEnd()
    {
        send(new Collaboration_EditSubModelEnd());
    }

    public void createSubModel(LDrawPart newPart, List<LDrawPart> partList)
    {
        Collaboration_CreateSubModel msg = new Collaboration_CreateSubModel();
        Collaboration_ModelData data = modelData(newPart.Model);
        // Replaces the indexed steps with a single step listing the moved parts' ids; the receiver
        // rebuilds the model from those parts.
        data.steps = new Collaboration_StepData[] { new Collaboration_StepData() };
        data.steps[0].partUids = partList.ConvertAll(item => getUid(item)).ToArray();
        msg.newPart = toPartData(newPart);
        msg.newPart.setModelData(data);
        send(msg);
    }

    public void partsOutSubModel(LDrawPart part, List<LDrawStep> resultList, bool preserveSteps, bool isReleaseRecursively, IUndoAction action)
    {
        Collaboration_PartsOutSubModel msg = new Collaboration_PartsOutSubModel();
        msg.targetPart = toPartData(part);
        msg.preserveSteps = preserveSteps;
        msg.isReleaseRecursively = isReleaseRecursively;
        // Sends the resulting steps with their parts' ids, in order, so the receiver can pair them
        // by position.
        msg.steps = resultList.ConvertAll(stepData).ToArray();
        send(msg);
        if (action != null)
            AddUndoAction(msg, action);
    }

    Collaboration_StepData stepData(LDrawStep step)
    {
        Collaboration_StepData data = new Collaboration_StepData();
        data.uid = getUid(step);
        data.partUids = step.SubParts.ConvertAll(item => getUid(item)).ToArray();
        return data;
    }

    public void editAssembly(LDrawPart part, bool isOneAssignedPart)
    {
        Collaboration_EditAssembly msg = new Collaboration_EditAssembly();
        msg.uid = getUid(part);
        // luid carries the flag here: 1 for a single assigned part, otherwise 0.
        msg.luid = isOneAssignedPart ? 1 : 0;
        send(msg);
    }

    public void EndEditAssembly()
    {
        send(new Collaboration_EndEditAssembly());
    }

    public void EditFlexibleElement(LDrawPart part)
    {
        Collaboration_EditFlexibleElement msg = new Collaboration_EditFlexibleElement();
        msg.uid = getUid(part);
        send(msg);
    }

    public void EndEditFlexibleElement(LDrawPart part)
    {
        Collaboration_EndEditFlexibleElement msg = new Collaboration_EndEditFlexibleElement();
        msg.uid = getUid(part);
        msg.luid = getUid(part.Model);
        // The whole edited model goes as text, which receivers load into their copy line by line.
        msg.modelData = part.Model.write(false);
        send(msg);
    }

    void sendSelectionIfChanged()
    {
        // Skipped while another file is open, since the local selection then belongs to that file.
        if (!connected || targetFile != BelleMex.Instance.LoadedFile)
            return;

        List<LDrawPart> selecting = SelectionManager.Instance.SelectingList;
        if (lastSentSelection.SetEquals(selecting))
            return;

        lastSentSelection = new HashSet<LDrawPart>(selecting);
        Collaboration_SelectingBricks msg = new Collaboration_SelectingBricks();
        // Any selected part not yet indexed gets its id here.
        msg.guid = selecting.ConvertAll(item => getUid(item)).ToArray();
        send(msg);
    }

    #endregion

    #region Receiving

    void receive(Collaboration_MessageW wrapper)
    {
        Collaboration_MessageA msg = wrapper.messageA;

        if (isHost)
        {
            if (msg.msgType == CollaborationMsgT.JoinABuilder)
            {
                welcome(wrapper.handler, (Collaboration_JoinABuilder)msg);
                return;
            }

            // A deletion of parts that another builder has selected is sent back only to its
            // sender, marked refused, and is applied nowhere.
            if (msg.msgType == CollaborationMsgT.DeleteBricks && isSelectedByOthers(((Collaboration_DeleteBricks)msg).uid, msg.initiatorId))
            {
                // Refused: the builder who sent it undoes his change.
                msg.state = -1;
                server.sendToClient(wrapper.handler, msg);
                return;
            }

            // Applied here first, then relayed to all clients, the sender included.
            apply(msg);
            server.sendToAll(msg);
            return;
        }

        // A client's own change coming back from the host was already applied locally, so only its
        // undo record matters.
        if (msg.initiatorId == myId)
        {
            List<IUndoAction> actions;
            if (msg.state == -1 && undoActionsByMsg.TryGetValue(msg.msgUID, out actions))
            {
                // Undone newest first, the reverse of the order in which they were recorded.
                for (int i = actions.Count - 1; i >= 0; i--)
                    actions[i].undo();
            }
            undoActionsByMsg.Remove(msg.msgUID);
            return;
        }

        apply(msg);
    }

    bool isSelectedByOthers(int[] uids, string builderId)
    {
        foreach (KeyValuePair<string, List<LDrawPart>> pair in selectingBricksByBuilders)
        {
            if (pair.Key == builderId)
                continue;
            foreach (int uid in uids)
            {
                LDrawPart part = find<LDrawPart>(uid);
                if (part != null && pair.Value.Contains(part))
                    return true;
            }
        }
        // The host's own selection counts too, unless the host sent the deletion, and only while
        // the shared file is the one open.
        if (builderId != myId)
        {
            foreach (int uid in uids)
            {
                LDrawPart part = find<LDrawPart>(uid);
                if (part != null && targetFile == BelleMex.Instance.LoadedFile && SelectionManager.Instance.SelectingList.Contains(part))
                    return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Host: a builder joined; he gets the model, and everyone the list of builders.
    /// </summary>
    void welcome(CollaborationClientHandler handler, Collaboration_JoinABuilder msg)
    {
        handlerToId[handler] = msg.initiatorId;
        idToBuilderNameDic[msg.initiatorId] = msg.builderName;

        Collaboration_LoadModel load = new Collaboration_LoadModel();
        load.initiatorId = myId;
        load.contents = targetFile.write(false);
        load.modelDatas = new Collaboration_ModelData[targetFile.SubModels.Count];
        for (int i = 0; i < targetFile.SubModels.Count; i++)
            load.modelDatas[i] = indexModel(targetFile.SubModels[i], null);
        server.sendToClient(handler, load);

        Collaboration_JoinABuilder builders = new Collaboration_JoinABuilder();
        builders.builderName = msg.builderName;
        // Keys and values come from the same dictionary, so the two arrays stay paired by index.
        builders.clientId = new List<string>(idToBuilderNameDic.Keys).ToArray();
        builders.builderNameArray = new List<string>(idToBuilderNameDic.Values).ToArray();
        // Sent to everyone, the joiner included; applyJoin replaces each receiver's builder list
        // with it.
        send(builders);

        if (onJoinOrLeaveBuilder != null)
            onJoinOrLeaveBuilder();
    }

    void apply(Collaboration_MessageA msg)
    {
        // Before a model is loaded, only session and chat messages are handled.
        if (targetFile == null && msg.msgType != CollaborationMsgT.LoadModel && msg.msgType != CollaborationMsgT.JoinABuilder
            && msg.msgType != CollaborationMsgT.Chat && msg.msgType != CollaborationMsgT.LeaveABuilder)
            return;

        BelleMex belleMex = BelleMex.Instance;

        switch (msg.msgType)
        {
            case CollaborationMsgT.LoadModel:
                applyLoadModel((Collaboration_LoadModel)msg);
                break;
            case CollaborationMsgT.JoinABuilder:
                applyJoin((Collaboration_JoinABuilder)msg);
                break;
            case CollaborationMsgT.LeaveABuilder:
                applyLeave((Collaboration_LeaveABuilder)msg);
                break;
            case CollaborationMsgT.Chat:
                applyChat((Collaboration_Chat)msg);
                break;
            case CollaborationMsgT.AddBricks:
                foreach (Collaboration_PartData data in ((Collaboration_AddBricks)msg).parts)
                {
                    // Parts already known by id are skipped, so a repeated add inserts nothing.
                    if (find<LDrawPart>(data.uid) == null)
                        belleMex.addBrick(targetFile, stepForPart(data), fromPartData(data));
                }
                break;
            case CollaborationMsgT.InsertBrick:
                {
                    Collaboration_InsertBrick insert = (Collaboration_InsertBrick)msg;
                    belleMex.insertBrick(targetFile, stepForPart(insert.part), fromPartData(insert.part), insert.index);
                }
                break;
            case CollaborationMsgT.DeleteBricks:
                {
                    List<LDrawPart> parts = findParts(((Collaboration_DeleteBricks)msg).uid);
                    belleMex.removeBricks(targetFile, parts);
                    // The removed parts' ids are dropped so they no longer find anything.
                    foreach (LDrawPart part in parts)
                        forget(part);
                }
                break;
            case CollaborationMsgT.ChangeBricksColor:
                {
                    Collaboration_ChangeBricksColor color = (Collaboration_ChangeBricksColor)msg;
                    foreach (LDrawPart part in findParts(color.uids))
                        belleMex.changeBrickColor(part, color.colorCode);
                }
                break;
            case CollaborationMsgT.TransformUpdatedBricks:
                {
                    Collaboration_TransformUpdatedBricks transform = (Collaboration_TransformUpdatedBricks)msg;
                    for (int i = 0; i < transform.uids.Length; i++)
                    {
                        LDrawPart part = find<LDrawPart>(transform.uids[i]);
                        if (part != null)
                            belleMex.translateABrick(targetFile, part, transform.newTransforms[i].getMatrix4x4());
                    }
                }
                break;
            case CollaborationMsgT.InsertStep:
                {
                    Collaboration_InsertStep insert = (Collaboration_InsertStep)msg;
                    LDrawModel model = find<LDrawModel>(insert.parentModelUid);
                    // A step that already has this id, or an unknown model, leaves nothing to do.
                    if (find<LDrawStep>(insert.uid) != null || model == null)
                        break;
                    LDrawStep step = new LDrawStep();
                    setUid(step, insert.uid);
                    belleMex.insertStep(targetFile, model, insert.index, step);
                }
                break;
            case CollaborationMsgT.DeleteSteps:
                // findSteps skips step ids unknown here.
                belleMex.removeSteps(targetFile, findSteps(((Collaboration_DeleteSteps)msg).uids));
                break;
            case CollaborationMsgT.MergeSteps:
                belleMex.mergeSteps(targetFile, findSteps(((Collaboration_MergeSteps)msg).guid));
                break;
            case CollaborationMsgT.UpdateStepInfo:
                {
                    Collaboration_UpdateStepInfo info = (Collaboration_UpdateStepInfo)msg;
                    LDrawStep step = find<LDrawStep>(info.stepGuid);
                    if (step != null)
                        belleMex.updateStepInfo(targetFile, step, findParts(info.partGuids));
                }
                break;
            case CollaborationMsgT.RenameSubModel:
                {
                    Collaboration_RenameSubModel rename = (Collaboration_RenameSubModel)msg;
                    LDrawModel model = find<LDrawModel>(rename.modelGuid);
                    if (model != null)
                        belleMex.renameModel(targetFile, model, rename.newModelName);
                }
                break;
            case CollaborationMsgT.LinkSubModel:
                {
                    Collaboration_LinkSubModel link = (Collaboration_LinkSubModel)msg;
                    LDrawPart part = find<LDrawPart>(link.partUid);
                    // Falls back to finding the model by file name when its id is unknown here.
                    LDrawModel model = find<LDrawModel>(link.newModelUid) ?? targetFile.getSubModelForModelFileName(link.newModelFileName);
                    if (part != null && model != null)
                        belleMex.linkAPartToSubModel(part, model);
                }
                break;
            case CollaborationMsgT.UnlinkSubModel:
                {
                    Collaboration_UnLinkSubModel unlink = (Collaboration_UnLinkSubModel)msg;
                    LDrawPart part = find<LDrawPart>(unlink.partGuid);
                    if (part != null)
                        indexModel(belleMex.unlinkFromSubModel(targetFile, part), unlink.newModelData);
                }
                break;
            case CollaborationMsgT.CreateSubModel:
                applyCreateSubModel((Collaboration_CreateSubModel)msg);
                break;
            case CollaborationMsgT.PartsOutSubModel:
                {
                    Collaboration_PartsOutSubModel partsOut = (Collaboration_PartsOutSubModel)msg;
                    LDrawPart part = find<LDrawPart>(partsOut.targetPart.uid);
                    if (part == null)
                        break;
                    List<LDrawStep> steps = belleMex.partsOutSubmodel(targetFile, part, partsOut.preserveSteps, partsOut.isReleaseRecursively);
                    // The resulting steps and their parts take the sender's ids by position, up to
                    // the shorter of each pair of lists.
                    for (int i = 0; i < steps.Count && i < partsOut.steps.Length; i++)
                    {
                        setUid(steps[i], partsOut.steps[i].uid);
                        List<LDrawPart> parts = steps[i].SubParts;
                        for (int p = 0; p < parts.Count && p < partsOut.steps[i].partUids.Length; p++)
                            setUid(parts[p], partsOut.steps[i].partUids[p]);
                    }
                }
                break;
            case CollaborationMsgT.SelectingBricks:
                selectingBricksByBuilders[msg.initiatorId] = findParts(((Collaboration_SelectingBricks)msg).guid);
                break;
            case CollaborationMsgT.EditSubModel:
                editingPathByBuilders[msg.initiatorId] = findParts(((Collaboration_EditSubModel)msg).guids);
                break;
            case CollaborationMsgT.EditSubModelEnd:
                editingPathByBuilders.Remove(msg.initiatorId);
                break;
            case CollaborationMsgT.EditAssembly:
            case CollaborationMsgT.EditFlexibleElement:
                {
                    // Both kinds carry the part in uid; the builder's editing path becomes that
                    // one part.
                    int uid = msg is Collaboration_EditAssembly ? ((Collaboration_EditAssembly)msg).uid : ((Collaboration_EditFlexibleElement)msg).uid;
                    editingPathByBuilders[msg.initiatorId] = findParts(new int[] { uid });
                }
                break;
            case CollaborationMsgT.EndEditAssembly:
                editingPathByBuilders.Remove(msg.initiatorId);
                break;
            case CollaborationMsgT.EndEditFlexibleElement:
                {
                    Collaboration_EndEditFlexibleElement end = (Collaboration_EndEditFlexibleElement)msg;
                    editingPathByBuilders.Remove(msg.initiatorId);
                    LDrawPart part = find<LDrawPart>(end.uid);
                    if (part != null && part.Model != null)
                        part.Model.initWithLines(end.modelData.Split('\n'));
                }
                break;
        }
    }

    void forget(LDrawPart part)
    {
        int uid;
        if (objectToUid.TryGetValue(part, out uid))
        {
            objectToUid.Remove(part);
            uidToObject.Remove(uid);
        }
    }

    void applyLoadModel(Collaboration_LoadModel msg)
    {
        LDrawFile file = new LDrawFile();
        file.initWithLines(msg.contents.Split('\n'));
        // Old ids are cleared before the host's are adopted.
        clearIds();
        indexFile(file, msg.modelDatas);

        targetFile = file;
        setConnected(true);
        // The file is opened only after its ids are in place, so messages handled later can find
        // its parts.
        BelleMex.Instance.openModelByLDrawFile(file);
    }

    void applyCreateSubModel(Collaboration_CreateSubModel msg)
    {
        Collaboration_ModelData data = msg.newPart.getModelData();
        // Parts unknown here are dropped; with none left, nothing is created.
        List<LDrawPart> parts = findParts(data.steps[0].partUids);
        if (parts.Count == 0)
            return;

        ICollection<LDrawStep> emptySteps;
        // The new submodel is created in the step of the first part found.
        LDrawPart newPart = BelleMex.Instance.createSubmodel(targetFile, parts[0].ParentStep, data.fileName, parts, out emptySteps);
        if (newPart == null)
            return;

        setUid(newPart, msg.newPart.uid);
        // Both the new part and its model adopt the sender's ids.
        setUid(newPart.Model, data.uid);
    }

    void applyJoin(Collaboration_JoinABuilder msg)
    {
        // Only the host's list message carries clientId; a message without it changes nothing.
        if (msg.clientId == null)
            return;

        // The list replaces the old one entirely, so its order, and with it each builder's colour,
        // follows the host's.
        idToBuilderNameDic.Clear();
        for (int i = 0; i < msg.clientId.Length; i++)
            idToBuilderNameDic[msg.clientId[i]] = msg.builderNameArray[i];

        if (onJoinOrLeaveBuilder != null)
            onJoinOrLeaveBuilder();
    }

    void applyLeave(Collaboration_LeaveABuilder msg)
    {
        idToBuilderNameDic.Remove(msg.builderId);
        selectingBricksByBuilders.Remove(msg.builderId);
        editingPathByBuilders.Remove(msg.builderId);

        if (onJoinOrLeaveBuilder != null)
            onJoinOrLeaveBuilder();
    }

    void applyChat(Collaboration_Chat msg)
    {
        // Kept in arrival order for the chat window; the callback fires after the message is
        // stored.
        chatMsgList.Add(msg);
        if (onReceiveChatMsg != null)
            onReceiveChatMsg(msg);
    }

    #endregion
}
