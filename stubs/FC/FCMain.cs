// Replaces the chest-FX asset's FCMain: a chest effect that is closed until ToggleOpen, and keeps that state; no particles are drawn.
using UnityEngine;

public class FCMain : MonoBehaviour
{
    public bool m_isOpen;

    public bool IsClosed()
    {
        return !m_isOpen;
    }

    public void ToggleOpen()
    {
        m_isOpen = !m_isOpen;
    }

    public void Close()
    {
        m_isOpen = false;
    }
}
