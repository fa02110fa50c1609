/*
 * Toolbar whose four buttons are wired in Start: undo, redo, insert image and insert text. Images
 * and text go into the slot selected in the page view. Undo and redo also notify the step editor
 * that its current step changed.
 */
using System.IO;

using UnityEngine;

public class Ins_MainMenu_Toolbar : MonoBehaviour {
    public SBButton m_Undo;
    public SBButton m_Redo;
    public SBButton m_Image;
    public SBButton m_Text;

    // Use this for initialization
    void Start() {
        EventDelegate.Add(m_Undo.onClick, HandleUndo);
        EventDelegate.Add(m_Redo.onClick, HandleRedo);
        EventDelegate.Add(m_Image.onClick, HandleInsertImage);
        EventDelegate.Add(m_Text.onClick, HandleInsertText);
    }

    void HandleUndo() {
        UndoRedoManager.Instance.Undo();
        Ins_StepEditor.Current.NotifyCurrentStepChanged();
    }

    void HandleRedo() {
        UndoRedoManager.Instance.Redo();
        Ins_StepEditor.Current.NotifyCurrentStepChanged();
    }

    void HandleInsertText() {
        Ins_PageDesign_PageView.Current.AddTextToSelectingSlot(null);
    }

    void HandleInsertImage() {
        // Paths that do not exist on disk are ignored. The file's raw bytes are passed unparsed to
        // the page view.
        FileBrowserHelper.ImportImage((string filePath) => {
            if( !System.IO.File.Exists(filePath) ) {
                return;
            }

            byte[] texContent = File.ReadAllBytes(filePath);

            Ins_PageDesign_PageView.Current.AddImageToSelectingSlot(texContent, true);
        });
    }
}
