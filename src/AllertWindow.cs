/*
 * Shows one message at a time on a canvas group, either as an alert that may hide itself after a
 * delay or as a yes/no question with caller callbacks. Each opening increments _openCount, which a
 * delayed close uses as a token.
 */
using System;
using System.Threading.Tasks;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class AllertWindow : MonoBehaviour
{
    [SerializeField] CanvasGroup _canvas;
    [SerializeField] TMP_Text _textField;

    [SerializeField] GameObject _bottomMenu;
    [SerializeField] Button _yesButton;
    [SerializeField] Button _noButton;

    bool _isOpened;
    /// <summary>
    /// Example: ShowAllert("a", 2) makes it 1, and ShowAllert("b") a second later makes it 2, so
    /// the pending close for "a" sees 1 != 2 and leaves "b" shown.
    /// </summary>
    int _openCount;

    public async void ShowAllert(string info, float duration = 0f)
    {
        if (_isOpened)
        {
            CloseWindow();
        }
        _textField.text = info;
        OpenWindow();
        if (duration > 0)
        {
            // Skipped when another alert or question replaced this one meanwhile.
            var openCount = _openCount;
            // Seconds become whole milliseconds, so a duration of 1.5 waits 1500 ms.
            await Task.Delay((int)(duration * 1000));
            if (openCount == _openCount)
            {
                CloseWindow();
            }
        }
    }

    public void ShowQuestion(string info, Action yesAnswer, Action noAnswer)
    {
        if (_bottomMenu == null || _yesButton == null || _noButton == null)
        {
            Debug.LogError("Can't show question!");
            return;
        }

        if (_isOpened)
        {
            CloseWindow();
        }

        _bottomMenu.SetActive(true);

        _textField.text = info;

        // Old listeners are removed so only this question's callbacks run; clicking a button does
        // not close the window by itself.
        _yesButton.onClick.RemoveAllListeners();
        _yesButton.onClick.AddListener(() => yesAnswer());

        _noButton.onClick.RemoveAllListeners();
        _noButton.onClick.AddListener(() => noAnswer());

        OpenWindow();
    }

    public void CloseWindow()
    {
        _canvas.SetActive(false);
        _isOpened = false;
        if (_bottomMenu != null)
        {
            _bottomMenu.SetActive(false);
        }
    }

    public void OpenWindow()
    {
        _canvas.SetActive(true);
        _isOpened = true;
        _openCount++;
    }
}
