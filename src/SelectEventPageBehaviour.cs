/*
 * Events tab that lists the exhibitions the cloud provider holds as available, one row each, and
 * loads an exhibition when its row is clicked. Refresh can first redeem an invite code typed by
 * the user, then refetches and rebuilds the list and offers to enter a newly joined event. Each
 * activation also resolves the application's event hash to an exhibition, joins it by its invite
 * code if it isn't listed yet, and loads it. Both async flows share the _refreshing flag and the
 * wait overlay.
 */
using UnityEngine;
using UnityEngine.UI;

public class SelectEventPageBehaviour : TabContent
{
    [SerializeField] private RectTransform _exhibitionsRowsContainer;
    [SerializeField] private ExhibitionView _rowPrefab;
    [SerializeField] private InputField _exhibitionInviteInput;
    /// <summary>
    /// Keeps the two async flows from overlapping; a call made while one is running returns at once
    /// and does nothing.
    /// </summary>
    private bool _refreshing;

    public sealed override void Activate()
    {
        base.Activate();
        RebuildExhibitionList();

        // While EventHash stays non-empty, each activation handles it again.
        if (!string.IsNullOrEmpty(ApplicationBehaviour.Instance.EventHash))
        {
            HandleEventHash();
        }
    }

    public async void OnRefreshExhibitionListClick()
    {
        if (_refreshing)
        {
            return;
        }
        _refreshing = true;
        ApplicationBehaviour.Instance.UI.SetActiveAwaiterWindow(true);

        ExhibitionData newExhibition = null;
        if (!string.IsNullOrEmpty(_exhibitionInviteInput.text))
        {
            var inviteResult = await ApplicationBehaviour.Instance.CloudProvider.TryInviteToExhibitionByCode(_exhibitionInviteInput.text);
            // A null exhibition means the invite failed; an empty message falls back to a generic
            // text.
            if (inviteResult.Item1 == null)
            {
                ApplicationBehaviour.Instance.UI.Allert.ShowAllert(string.IsNullOrEmpty(inviteResult.Item2) ? "Some error was happened. Please try again." : inviteResult.Item2);
            }
            else
            {
                newExhibition = inviteResult.Item1;
            }
        }
        // The input is cleared whether or not the code worked, and the list is refetched even with
        // no code, so an empty input just refreshes.
        _exhibitionInviteInput.text = string.Empty;

        await ApplicationBehaviour.Instance.CloudProvider.TryGetExhibitions();
        RebuildExhibitionList();

        ApplicationBehaviour.Instance.UI.SetActiveAwaiterWindow(false);
        _refreshing = false;

        // The question is shown only after the overlay is hidden and the flag is released.
        if (newExhibition != null)
        {
            ApplicationBehaviour.Instance.UI.Allert.ShowQuestion("New event:\n" + newExhibition.Name + " \n Do you want enter now?", () =>
            {
                ApplicationBehaviour.Instance.UI.Allert.CloseWindow();
                ApplicationBehaviour.Instance.LoadExhibition(newExhibition);
            }, () =>
            {
                ApplicationBehaviour.Instance.UI.Allert.CloseWindow();
            });
        }
    }

    private void RebuildExhibitionList()
    {
        // Destroy is deferred to the end of the frame, so childCount doesn't shrink in this loop;
        // DetachChildren then removes the old rows from the container at once, so new rows don't
        // sit beside them.
        for (int i = 0; i < _exhibitionsRowsContainer.childCount; i++)
        {
            Destroy(_exhibitionsRowsContainer.GetChild(i).gameObject);
        }
        _exhibitionsRowsContainer.DetachChildren();

        foreach (var item in ApplicationBehaviour.Instance.CloudProvider.AvaliableExhibitions)
        {
            ExhibitionView row = Instantiate(_rowPrefab, _exhibitionsRowsContainer, false);
            row.Initialize(item, (ExhibitionData selectedInfo) =>
            {
                ApplicationBehaviour.Instance.LoadExhibition(selectedInfo);
            });
        }
    }

    private async void HandleEventHash()
    {
        if (_refreshing)
        {
            return;
        }
        _refreshing = true;
        ApplicationBehaviour.Instance.UI.SetActiveAwaiterWindow(true);

        ExhibitionData hashedExhibition = null;
        var exhibitionInvite = await ApplicationBehaviour.Instance.CloudProvider.TryGetExhibitionInviteByHash(ApplicationBehaviour.Instance.EventHash);
        if(exhibitionInvite.Item1 == null)
        {
            ApplicationBehaviour.Instance.UI.Allert.ShowAllert(string.IsNullOrEmpty(exhibitionInvite.Item2) ? "Some error was happened. Please try again." : exhibitionInvite.Item2);
        }
        else
        {
            // An invite already in the available list is loaded without redeeming its code again.
            var localExhibition = ApplicationBehaviour.Instance.CloudProvider.AvaliableExhibitions.Find(exhibition => exhibition.Id == exhibitionInvite.Item1.id);
            if (localExhibition != null)
            {
                hashedExhibition = localExhibition;
            }
            else
            {
                var inviteResult = await ApplicationBehaviour.Instance.CloudProvider.TryInviteToExhibitionByCode(exhibitionInvite.Item1.invite_code);
                if (inviteResult.Item1 == null)
                {
                    ApplicationBehaviour.Instance.UI.Allert.ShowAllert(string.IsNullOrEmpty(inviteResult.Item2) ? "Some error was happened. Please try again." : inviteResult.Item2);
                }
                else
                {
                    hashedExhibition = inviteResult.Item1;
                    // The list is refetched only when the invite code was just redeemed, so the
                    // new event shows up in it.
                    await ApplicationBehaviour.Instance.CloudProvider.TryGetExhibitions();
                    RebuildExhibitionList();
                }
            }
        }

        ApplicationBehaviour.Instance.UI.SetActiveAwaiterWindow(false);
        _refreshing = false;

        if (hashedExhibition != null)
        {
            ApplicationBehaviour.Instance.LoadExhibition(hashedExhibition);
        }
    }
}
