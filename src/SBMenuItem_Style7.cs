/*
 * A menubar menu component whose init does nothing.
 */
using UnityEngine;

[AddComponentMenu("SB/Menu Item Style7 : Menubar Menu")]
public class SBMenuItem_Style7 : SBMenuItem {
    public override void init() {
        //do nothing
    }
}
