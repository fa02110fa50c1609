/*
 * Records a batch of added parts as one undoable step. Undo removes them through BelleMexWrapper
 * and remembers the step that the first part belonged to, and redo adds the same parts back into
 * that step.
 */
using UnityEngine;
using System.Collections.Generic;

public class AddBricksAction : UndoAction {
	private LDrawStep parentStep;
	
	private List<LDrawPart> partList = new List<LDrawPart>();
	
	public AddBricksAction () {
	}
	
	public AddBricksAction ( LDrawPart part ) : this () {
		partList.Add( part );
	}
	
	public AddBricksAction ( List<LDrawPart> partList ) : this () {
		foreach ( LDrawPart part in partList ) {
			this.partList.Add( part );
		}
	}
	
	public override void undo () {
		setEditingPart ();
		
		if ( partList.Count == 0 ) return;
		
		// Only the first part's parent step is saved, and redo puts every part back into that one
		// step. Redo reads this field, so it has a value only after undo or undoLocally has run.
		parentStep = partList[0].ParentStep;
		BelleMexWrapper.Instance.removeBricks( this.partList, false, false, true );
	}
	
	public void undoLocally () {
		setEditingPart ();
		
		if ( partList.Count == 0 ) return;
		
		parentStep = partList[0].ParentStep;
		BelleMexWrapper.Instance.removeBricks( this.partList, false, false, false );
	}
	
	public override void redo () {
		setEditingPart ();
		
		if ( partList.Count == 0 ) return;
		
		BelleMexWrapper.Instance.addBricks( parentStep, this.partList, false, true );
	}
}
