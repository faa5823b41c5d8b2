/*
 * Skills tab cell whose per-frame update does nothing.
 */
using UnityEngine;

public class SkillsMenuCell : TabMenuCell
{
    public override void Handle_CellUpdate()
    {
    }
}
