using System;
using System.Collections.Generic;
using System.Linq;
using RALRENOR.UI;
using UnityEngine;

//@CTK Exclude Class
public class ScrollManager : SingletonBehaviour<ScrollManager>
{
    /// <summary>
    /// The top of the stack is the visible scroll. An empty stack is detected by catching the
    /// InvalidOperationException thrown by Peek and Pop.
    /// </summary>
    private Stack<PaperScroll> m_scrollStack = new Stack<PaperScroll>();

    public PaperScroll Peek()
    {
        if (m_scrollStack.Count == 0)
        {
            return null;
        }
        return m_scrollStack.Peek();
    }

    public bool AreScrollsBusy()
    {
        PaperScroll[] array = m_scrollStack.ToArray();
        foreach (PaperScroll paperScroll in array)
        {
            if (paperScroll.Animating || paperScroll.WaitingOnCallback)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Request to add (Open) a scroll to the top of the stack, contract one scroll (close) and open the new scroll.
    /// </summary>
    /// <param name="scroll"></param>
    public bool AddScroll(PaperScroll scroll)
    {
        // Permanent scrolls never enter the stack; they get false here and in RemoveScroll.
        if (scroll.Permanent) { return false; }

        if (IsInStack(scroll))
        {
            Debug.LogError("#SCROLLMANAGER#" + __FUNCTION_._ + "ERROR: Scroll trying to be added that is ALREADY in the stack, not adding it, you should find out WHY it's adding it twice and stop this - " + scroll.name);
            return false;
        }

        try
        {
            PaperScroll previousScroll = m_scrollStack.Peek();
            // A TopBloke scroll keeps the top spot and the new scroll goes beneath it. Otherwise
            // the old top is not popped: it stays under the new scroll so RemoveScroll can reveal
            // it again.
            if (previousScroll.TopBloke)
            {
                _pop();
                _push(scroll);
                _push(previousScroll); //Put the top scroll back on and just move it up the scroll stack beneath the new one
                scroll.OpenButHide();
            }
            else
            {
                // close the scroll at the top of the stack and add the new one
                previousScroll.CloseScrollVisuallyOnly(() => { _onPaperTopScrollClosed(scroll); });
            }
        }
        catch (InvalidOperationException)
        {
            // Reached only when the stack was empty, so the scroll opens directly with nothing to
            // hide.
            _push(scroll);
            scroll.OpenProper();
        }

        return true;
    }

    private PaperScroll _pop()
    {
        return m_scrollStack.Pop();
    }

    private void _push(PaperScroll s)
    {
        m_scrollStack.Push(s);
    }

    /// <summary>
    /// Removes a specified scroll from the stack - if it's on top then close it and revert to previous scroll, if it's not on top
    /// then if specified it will remove it from anywhere in the stack. (For time being caller must take responsibility for the closing scroll)
    /// </summary>
    /// <param name="scroll">The scroll to remove</param>
    /// <param name="callBackToRunOnceClosed">Optional callback to run when closed</param>
    /// <param name="removeIfNotTop">(default false) Allow the removal of scrolls that are not on the top of the stack.</param>
    public bool RemoveScroll(PaperScroll scroll, Action callBackToRunOnceClosed = null, bool removeIfNotTop = false)
    {
        if (scroll.Permanent) { return false; }

        PaperScroll topScroll = null;

        try
        {
            topScroll = m_scrollStack.Peek();

            // A scroll below the top is removed only when removeIfNotTop is set; either way the
            // call returns true.
            if (scroll != topScroll)
            {
                bool isInStack = m_scrollStack.Contains(scroll);
                if (removeIfNotTop && isInStack)
                {
                    RemoveScrollFromStack(scroll, callBackToRunOnceClosed);
                }
                return true;
            }

            topScroll = _pop();

            // Peek throws if the popped scroll was the last one; the catch then closes it without
            // reopening anything.
            PaperScroll lastScroll = m_scrollStack.Peek();

            topScroll.CloseProper(() => { _onPaperTopScrollOpen(lastScroll, callBackToRunOnceClosed); });
        }
        catch (InvalidOperationException)
        {
            // topScroll is still null when the stack was empty from the start, so the requested
            // scroll is closed on its own.
            if (topScroll)
            {
                topScroll.CloseProper(callBackToRunOnceClosed);
            }
            else if (scroll.gameObject)
            {
                scroll.CloseProper(callBackToRunOnceClosed);
            }
        }

        return true;
    }

    public bool Contains(PaperScroll scroll)
    {
        return m_scrollStack.Contains(scroll);
    }

    public void CloseRemoveAllScrolls()
    {
        PaperScroll[] array = m_scrollStack.ToArray();
        foreach (PaperScroll paperScroll in array)
        {
            paperScroll.Close(null, false);
        }
    }

    public void RemoveAllScrolls()
    {
        // Stack enumeration runs top to bottom, so this copy reverses it and removal starts from
        // the bottom. Working from a copy keeps RemoveScrollFromStack from changing the collection
        // being enumerated. TopBloke scrolls are kept.
        Stack<PaperScroll> stack = new Stack<PaperScroll>();
        foreach (PaperScroll paperScroll in m_scrollStack)
        {
            if (!paperScroll.TopBloke)
            {
                stack.Push(paperScroll);
            }
        }
        foreach (PaperScroll scroll in stack)
        {
            RemoveScrollFromStack(scroll, null);
        }
    }

    private void _onPaperTopScrollClosed(PaperScroll scroll)
    {
        // The new scroll is pushed only if it is still requested open when the old top finishes
        // closing; otherwise it never enters the stack.
        if (scroll.RequestedState == PaperScroll.RequestedStateE.Open) // Ahh, but what if we want to close it before it's done opening?!
        {
            _push(scroll);
            scroll.OpenProper();
        }
    }

    private void _onPaperTopScrollOpen(PaperScroll scroll, Action callBackToRunOnceClosed = null)
    {
        // The revealed scroll may have been removed while the other one closed. In that case
        // neither the callback nor the reopen happens.
        if (!scroll) { return; }
        if (!IsInStack(scroll)) { return; }
        if (callBackToRunOnceClosed != null)
        {
            callBackToRunOnceClosed();
        }
        scroll.OpenScrollVisuallyOnly(null);
    }

    public bool IsInStack(PaperScroll scroll)
    {
        return m_scrollStack.Contains(scroll);
    }

    /// <summary>
    ///  A quick hack to remove a specified scroll from the stack - if it's on top then close it and revert to previous scroll, if it's not on top
    /// then remove it from anywhere in the stack. (For time being caller must take responsibility for the closing scroll)
    /// </summary>
    /// <param name="scrollToRemove"></param>
    /// <param name="callBackToRunOnceClosed"></param>
    public void RemoveScrollFromStack(PaperScroll scrollToRemove, Action callBackToRunOnceClosed = null)
    {
        // Pops down to the target, then pushes the held scrolls back so the rest keep their order.
        // If the target is missing, the whole stack is popped and restored unchanged.
        bool found = false;
        Stack<PaperScroll> holding = new Stack<PaperScroll>();

        try
        {
            while (m_scrollStack.Count > 0 && !found)
            {
                PaperScroll scroll = _pop();
                if (scroll == scrollToRemove)
                {
                    found = true;
                    // The scroll is force-closed while it is already off the stack.
                    scrollToRemove.ForceScrollClosed(callBackToRunOnceClosed);
                }
                else
                {
                    holding.Push(scroll);
                }
            }
        }
        catch (InvalidOperationException)
        {
        }

        int sCount = holding.Count;
        for (int i = 0; i < sCount; i++)
        {
            PaperScroll scroll = holding.Pop();
            _push(scroll);
        }
    }

    /// <summary>
    /// Calls are compiled out unless RALRENOR_ENABLE_LOGGING is defined.
    /// </summary>
    [System.Diagnostics.Conditional("RALRENOR_ENABLE_LOGGING")]
    private void _log(object o)
    {
        string values = StringUtil.ToCSV((from s in m_scrollStack select (s ? s.name : "null")));
    }
}
