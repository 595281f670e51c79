// Stand-in for the inventory screen's skills button and the skills dialog's close button.
public partial class InventoryGui
{
    public void OnOpenSkills()
    {
        if (Player.m_localPlayer != null && m_skillsDialog != null) m_skillsDialog.gameObject.SetActive(true);
    }
}

public partial class SkillsDialog
{
    public void OnClose() => gameObject.SetActive(false);
}
