/*
 * Loads a set of male and female avatars plus an optional custom one, lines each group up in a row
 * under its own root object, and lets the user step through, switch group and submit a choice.
 * Initialize destroys old roots, builds new ones and starts every load. AvatarLoader_OnCompleted
 * parents each finished avatar and counts down _needLoadCount; at zero it runs the stored
 * after-load action, which sorts the rows and selects the starting avatar. SelectAvatar,
 * ActivateAvatarGroup and the navigation handlers share _activeGender and _currentAvatarIndex, an
 * index into the children of the active root, so SortAvatars must run before any selection.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using ReadyPlayerMe;
using Numba.Awaiting;
using Numba.Tweens;

public class Avatar3DSceneBehaviour : MonoBehaviour
{
    /// <summary>
    /// URLs of the masculine avatars to load; the completion handler also appends any finished URL
    /// it does not already hold.
    /// </summary>
    [SerializeField]
    private List<string> _menAvatars;
    [SerializeField]
    private List<string> _womenAvatars;
    /// <summary>
    /// Anchor whose position and rotation the active root takes; the inactive root sits 100 units
    /// above it.
    /// </summary>
    [SerializeField]
    private Transform _zeroPoint;
    [SerializeField]
    private UnityEngine.UI.Toggle _maleToggle;
    [SerializeField]
    private UnityEngine.UI.Toggle _femaleToggle;

    /// <summary>
    /// Raised by OnSubmitAvatarClick with the URL of the chosen avatar.
    /// </summary>
    public StringEvent OnAvatarSubmit = new StringEvent();

    /// <summary>
    /// Both roots are created with no parent, so OnEnable and OnDisable show and hide them by hand.
    /// </summary>
    private GameObject _mensRoot;
    private GameObject _womensRoot;
    private OutfitGender _activeGender = OutfitGender.Masculine;
    /// <summary>
    /// Child index, within the active root, of the avatar currently brought forward.
    /// </summary>
    private int _currentAvatarIndex = 0;

    /// <summary>
    /// True while SelectAvatar's tweens run; PreviousAvatar and NextAvatar ignore input then.
    /// </summary>
    private bool _isSelecting = false;
    /// <summary>
    /// Loads still outstanding; the completion handler runs the after-load action when this reaches
    /// zero.
    /// </summary>
    private int _needLoadCount = 0;
    /// <summary>
    /// Last submitted or initially restored avatar; Empty (Index -1) until the after-load action or
    /// a submit sets it.
    /// </summary>
    private AvatarPosition _currentSelectedAvatar = AvatarPosition.Empty;
    private int _startAvatarIndex = 0;
    /// <summary>
    /// URL of an avatar loaded outside the configured lists, removed from them on the next
    /// Initialize.
    /// </summary>
    private string _customAvatar;

    /// <summary>
    /// Running count of completed avatars per group; each new one is placed one unit further along
    /// local x.
    /// </summary>
    private volatile int _distanceMen = 0;
    private volatile int _distanceWomen = 0;

    /// <summary>
    /// Length in seconds of every selection tween and of SelectAvatar's wait.
    /// </summary>
    private  float _selectDuration = 0.4f;

    /// <summary>
    /// Built in Initialize so it captures that call's arguments; run once the load count hits zero.
    /// </summary>
    private System.Action _internalAfterLoadingAllAvatarsAction;

    public void Initialize(string currentAvatar, System.Action afterLoadingAllAvatarsAction)
    {
        // Captured by the after-load action, which sets it before use.
        int startAvatarIndex = 0;
        _currentAvatarIndex = 0;
        _distanceMen = 0;
        _distanceWomen = 0;

        // Destroying the old roots discards avatars from a previous call before new ones are
        // loaded.
        if (_mensRoot != null)
        {
            Destroy(_mensRoot);
        }

        if (_womensRoot != null)
        {
            Destroy(_womensRoot);
        }

        if (!_currentSelectedAvatar.IsEmpty)
        {
            // The custom avatar that the last load added to a list is dropped; the configured ones stay.
            _menAvatars.Remove(_customAvatar);
            _womenAvatars.Remove(_customAvatar);
        }

        // Runs after all loads finish. Sorting must come before the lookups below, which rely on
        // child order matching x position.
        _internalAfterLoadingAllAvatarsAction = async () =>
        {
            await new WaitForSeconds(1f);
            SortAvatars();
            await new WaitForSeconds(1.0f);

            // With no current avatar, index 0 is recorded as masculine; the active group is not
            // changed here.
            if (string.IsNullOrEmpty(currentAvatar))
            {
                startAvatarIndex = 0;
                _currentSelectedAvatar = new AvatarPosition { Index = 0, Gender = OutfitGender.Masculine };
            }
            else
            {
                // A custom URL has already been added to one list by the completion handler, so it
                // is found here too.
                if (_menAvatars.Contains(currentAvatar))
                {
                    ActivateAvatarGroup(OutfitGender.Masculine);
                    // The list index is only a fallback; the loop replaces it with the child whose
                    // stored URL matches, because arrival order, not list order, set each child's
                    // position.
                    var index = _menAvatars.IndexOf(currentAvatar);
                    for (int i = 0; i < _mensRoot.transform.childCount; i++)
                    {
                        if (_mensRoot.transform.GetChild(i).GetComponent<AvatarMetadataHolder>().URL == currentAvatar)
                        {
                            index = i;
                            break;
                        }
                    }

                    startAvatarIndex = index; 
                    _currentSelectedAvatar = new AvatarPosition { Index = index, Gender = OutfitGender.Masculine };
                }
                else if (_womenAvatars.Contains(currentAvatar))
                {
                    ActivateAvatarGroup(OutfitGender.Feminine);
                    var index = _womenAvatars.IndexOf(currentAvatar);
                    for (int i = 0; i < _womensRoot.transform.childCount; i++)
                    {
                        if (_womensRoot.transform.GetChild(i).GetComponent<AvatarMetadataHolder>().URL == currentAvatar)
                        {
                            index = i;
                            break;
                        }
                    }

                    startAvatarIndex = index;
                    _currentSelectedAvatar = new AvatarPosition { Index = index, Gender = OutfitGender.Feminine };

                    // SetIsOnWithoutNotify updates the toggle's display without raising its change
                    // event.
                    _femaleToggle.SetIsOnWithoutNotify(true);
                }
            }

            await SelectAvatar(startAvatarIndex);

            await new WaitForSeconds(1.0f);

            afterLoadingAllAvatarsAction?.Invoke();
        };

        // One completion is expected per URL; for example, 3 male and 2 female URLs plus a custom
        // one give 6.
        _needLoadCount = _menAvatars.Count + _womenAvatars.Count;

        var avatarLoader = new LanrolinAvatarLoader();
        avatarLoader.OnCompleted += AvatarLoader_OnCompleted;

        _mensRoot = new GameObject("RootM");
        _mensRoot.transform.position = _zeroPoint.transform.position;
        _mensRoot.transform.rotation = _zeroPoint.transform.rotation;

        _womensRoot = new GameObject("RootW");
        // The feminine root starts 100 units up, so the masculine group is the one at the anchor
        // at first.
        _womensRoot.transform.position = _zeroPoint.transform.position + Vector3.up * 100;
        _womensRoot.transform.rotation = _zeroPoint.transform.rotation;


        // A current avatar in neither list is loaded as Neutral and counted as one more load.
        if (!string.IsNullOrEmpty(currentAvatar) && !_menAvatars.Contains(currentAvatar) && !_womenAvatars.Contains(currentAvatar))
        {
            _needLoadCount += 1;
            _customAvatar = currentAvatar;
            avatarLoader.LoadAvatar(currentAvatar, OutfitGender.Neutral);
        }

        for (int i = 0; i < _menAvatars.Count; i++)
        {
            var url = _menAvatars[i];
            avatarLoader.LoadAvatar(url, OutfitGender.Masculine);
        }

        for (int i = 0; i < _womenAvatars.Count; i++)
        {
            var url = _womenAvatars[i];
            avatarLoader.LoadAvatar(url, OutfitGender.Feminine);
        }
    }

    private void AvatarLoader_OnCompleted(object sender, CompletionEventArgs e)
    {
        // IDs come from arrival order: the third masculine avatar to finish gets ID 2 and sits at
        // local x -2, whichever list slot it came from.
        int avatarID = 0;
        GameObject root;
        // Any outfit gender other than Masculine joins the feminine group and list.
        if (e.Metadata.OutfitGender == OutfitGender.Masculine)
        {
            avatarID = _distanceMen;
            _distanceMen += 1;

            root = _mensRoot;

            if (!_menAvatars.Contains(e.Url))
            {
                _menAvatars.Add(e.Url);
            }
        }
        else
        {
            avatarID = _distanceWomen;
            _distanceWomen += 1;

            root = _womensRoot;

            if (!_womenAvatars.Contains(e.Url))
            {
                _womenAvatars.Add(e.Url);
            }
        }

        // The URL is stored on the object so selection and submit can map a child back to its URL.
        e.Avatar.AddComponent<AvatarMetadataHolder>().URL = e.Url;
        e.Avatar.name = e.Url;
        e.Avatar.transform.parent = root.transform;
        e.Avatar.transform.localRotation = Quaternion.identity;
        e.Avatar.transform.localPosition = new Vector3(-avatarID, 0, 0);
        var animator = e.Avatar.GetComponent<Animator>();
        // With root motion off, animations do not move the avatar out of its slot in the row.
        animator.applyRootMotion = false;
        RuntimeAnimatorController controller;
        if (e.Metadata.OutfitGender == OutfitGender.Masculine)
        {
            // Each avatar gets its own instance of the controller loaded from Resources.
            controller = Instantiate(Resources.Load<RuntimeAnimatorController>("LanrolinAnimations/AnimatorControllers/MaleFullbody"));
        }
        else
        {
            controller = Instantiate(Resources.Load<RuntimeAnimatorController>("LanrolinAnimations/AnimatorControllers/FemaleFullbody"));
        }

        animator.runtimeAnimatorController = controller;       

        _startAvatarIndex = avatarID;
        // The count drops only after setup, so the after-load action sees every avatar parented
        // and placed.
        _needLoadCount -= 1;
        if (_needLoadCount == 0)
        {
            _internalAfterLoadingAllAvatarsAction?.Invoke();
        }
    }

    public async void GoToCurrentSelectedAvatar()
    {
        // Turns on the toggle of the stored group, then moves the row to the stored index.
        if(_currentSelectedAvatar.Gender == OutfitGender.Masculine)
        {
            _maleToggle.isOn = true;
        }
        else
        {
            _femaleToggle.isOn = true;
        }
        await SelectAvatar(_currentSelectedAvatar.Index);
    }

    private void OnEnable()
    {
        if (_mensRoot != null)
        {
            _mensRoot.SetActive(true);
        }

        if(_womensRoot != null)
        {
            _womensRoot.SetActive(true);
        }
    }

    private void OnDisable()
    {
        if (_mensRoot != null)
        {
            _mensRoot.SetActive(false);
        }

        if (_womensRoot != null)
        {
            _womensRoot.SetActive(false);
        }
    }

    /// <summary>
    /// Reorders children so that sibling i is the avatar at local x -i, making child index equal
    /// row position; for example, children at x 0, -2, -1 end up ordered 0, -1, -2. Each Find
    /// relies on exactly one child per integer distance.
    /// </summary>
    private void SortAvatars()
    {
        // A snapshot list is needed because SetSiblingIndex changes GetChild order during the
        // loop.
        var mens = new List<Transform>();
        for (int i = 0; i < _mensRoot.transform.childCount; i++)
        {
            mens.Add(_mensRoot.transform.GetChild(i));
        }

        for(int  i= 0; i < mens.Count; i++)
        {
            mens.Find(t => (int)Mathf.Abs(t.localPosition.x) == i).SetSiblingIndex(i);
        }

        var womens = new List<Transform>();
        for (int i = 0; i < _womensRoot.transform.childCount; i++)
        {
            womens.Add(_womensRoot.transform.GetChild(i));
        }

        for (int i = 0; i < womens.Count; i++)
        {
            womens.Find(t => (int)Mathf.Abs(t.localPosition.x) == i).SetSiblingIndex(i);
        }
    }

    /// <summary>
    /// Tweens both roots to number units from the anchor along world x, pushes the previous child
    /// back to z 0 and brings child number forward to z 0.75, then waits out the tween. number must
    /// be a valid child index of the active root.
    /// </summary>
    public async Task SelectAvatar(int number)
    {
        _isSelecting = true;

        Vector3 mensEndPos = new Vector3(_zeroPoint.transform.position.x - number, _mensRoot.transform.position.y, _mensRoot.transform.position.z);
        Vector3 womensEndPos = new Vector3(_zeroPoint.transform.position.x - number, _womensRoot.transform.position.y, _womensRoot.transform.position.z);

        Tween.Create(_mensRoot.transform.position, mensEndPos, (pos) => _mensRoot.transform.position = pos, _selectDuration).Play();
        Tween.Create(_womensRoot.transform.position, womensEndPos, (pos) => _womensRoot.transform.position = pos, _selectDuration).Play();

        // When the index is unchanged, only the forward tween below runs.
        if (_currentAvatarIndex != number)
        {
            var previousTransform = (_activeGender == OutfitGender.Masculine? _mensRoot : _womensRoot).transform.GetChild(_currentAvatarIndex);
            Vector3 previousEndPos = new Vector3(previousTransform.localPosition.x, previousTransform.localPosition.y, 0.0f);
            Tween.Create(previousTransform.localPosition, previousEndPos, (pos) => previousTransform.localPosition = pos, _selectDuration).Play();
        }

        var nextTransform = (_activeGender == OutfitGender.Masculine ? _mensRoot : _womensRoot).transform.GetChild(number);
        Vector3 nextEndPos = new Vector3(nextTransform.localPosition.x, nextTransform.localPosition.y, 0.75f);
        Tween.Create(nextTransform.localPosition, nextEndPos, (pos) => nextTransform.localPosition = pos, _selectDuration).Play();

        // _currentAvatarIndex changes only after the wait, so it names the previous child while
        // the tweens run.
        await new WaitForSeconds(_selectDuration);
        _currentAvatarIndex = number;

        _isSelecting = false;
    }

    /// <summary>
    /// Puts the chosen root at the anchor and the other 100 units above it, and resets every child
    /// of the chosen root to z 0. The current index is left as is, so callers reset it.
    /// </summary>
    public void ActivateAvatarGroup(OutfitGender gender)
    {
        if (gender == OutfitGender.Masculine)
        {
            _mensRoot.transform.position = _zeroPoint.transform.position;

            _mensRoot.transform.rotation = _zeroPoint.transform.rotation;

            _womensRoot.transform.position = _zeroPoint.transform.position + Vector3.up * 100;
            _womensRoot.transform.rotation = _zeroPoint.transform.rotation;

            for (int i = 0; i < _mensRoot.transform.childCount; i++)
            {
                var child = _mensRoot.transform.GetChild(i);
                child.localPosition = new Vector3(child.localPosition.x, child.localPosition.y, 0.0f);
            }
        }
        else
        {
            _mensRoot.transform.position = _zeroPoint.transform.position + Vector3.up * 100;
            _mensRoot.transform.rotation = _zeroPoint.transform.rotation;

            _womensRoot.transform.position = _zeroPoint.transform.position;
            _womensRoot.transform.rotation = _zeroPoint.transform.rotation;

            for (int i = 0; i < _womensRoot.transform.childCount; i++)
            {
                var child = _womensRoot.transform.GetChild(i);
                child.localPosition = new Vector3(child.localPosition.x, child.localPosition.y, 0.0f);
            }
        }

        _activeGender = gender;
    }

    public void PreviousAvatar()
    {
        if (_isSelecting)
        {
            return;
        }

        // The returned task is not awaited; _isSelecting blocks further steps until it completes.
        if (_currentAvatarIndex > 0)
        {
            SelectAvatar(_currentAvatarIndex - 1); 
        }
    }

    public void NextAvatar()
    {
        if (_isSelecting)
        {
            return;
        }

        var max = 0;
        if (_activeGender == OutfitGender.Masculine)
        {
            max = _mensRoot.transform.childCount;
        }
        else
        {
            max = _womensRoot.transform.childCount;
        }

        // Highest valid index; with 5 children, max is 4.
        max--;

        if (_currentAvatarIndex < max)
        {
            SelectAvatar(_currentAvatarIndex + 1); 
        }
    }

    public void OnSetMaleGender(bool value)
    {
        // Toggles also call with false when switched off; only the switch-on call acts.
        if (!value)
        {
            return;
        }

        ActivateAvatarGroup(OutfitGender.Masculine);       
        // Resetting to 0 first makes SelectAvatar skip the push-back, whose old index may not
        // exist in the newly active group.
        _currentAvatarIndex = 0;
        SelectAvatar(_currentAvatarIndex);
    }

    public void OnSetFemaleGender(bool value)
    {
        if (!value)
        {
            return;
        }

        ActivateAvatarGroup(OutfitGender.Feminine);
        _currentAvatarIndex = 0;
        SelectAvatar(_currentAvatarIndex);
    }

    /// <summary>
    /// Reads the URL from the forward child of the active group, records that position for
    /// GoToCurrentSelectedAvatar and the next Initialize, and raises OnAvatarSubmit with it.
    /// </summary>
    public void OnSubmitAvatarClick()
    {
        string url;
        if (_activeGender == OutfitGender.Masculine)
        {
            url = _mensRoot.transform.GetChild(_currentAvatarIndex).GetComponent<AvatarMetadataHolder>().URL;

            _currentSelectedAvatar = new AvatarPosition { Index = _currentAvatarIndex, Gender = OutfitGender.Masculine };
        }
        else
        {
            url = _womensRoot.transform.GetChild(_currentAvatarIndex).GetComponent<AvatarMetadataHolder>().URL;

            _currentSelectedAvatar = new AvatarPosition { Index = _currentAvatarIndex, Gender = OutfitGender.Feminine };
        }

        OnAvatarSubmit?.Invoke(url);
    }

    /// <summary>
    /// A concrete subclass lets the string event be serialized and wired in the Inspector.
    /// </summary>
    [System.Serializable]
    public class StringEvent : UnityEngine.Events.UnityEvent<string> { }
}
