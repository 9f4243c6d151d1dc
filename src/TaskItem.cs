/*
 * Shows one task row and forwards its clicks to the owner. InitTask stores the TaskMessage and the
 * callback and then renders the texts and the state. UpdateTaskState uses TaskState to choose
 * which of the three button visuals is active and whether _btn can be pressed. The owner receives
 * this item on click and can read TaskMessage, change it and call UpdateView or UpdateTaskState to
 * redraw.
 */
using UnityEngine;
using UnityEngine.UI;

public class TaskItem : MonoBehaviour
{
    [SerializeField] private Text _indexTxt;
    [SerializeField] private Text _contentTxt;
    [SerializeField] private Text _coinTxt;
    [SerializeField] private UIButton _uiBtn;
    [SerializeField] private Button _btn;


    [SerializeField] private GameObject _btnGo;
    [SerializeField] private GameObject _btnGet;
    [SerializeField] private GameObject _btnAlreadyGet;
    [SerializeField] private GameObject _line;

    public TaskMessage TaskMessage { get; private set; }

    private Callback<TaskItem> _clickCallback;

    private void Awake()
    {
        _uiBtn.SetClickCallback(OnBtnClick);
    }

    private void OnDestroy()
    {
        _uiBtn.RemoveClickCallback(OnBtnClick);
    }

    public void InitTask(TaskMessage taskMessage, Callback<TaskItem> clickCallback)
    {
        TaskMessage = taskMessage;
        _clickCallback = clickCallback;
        UpdateView();
    }

    public void UpdateView()
    {
        _indexTxt.text = TaskMessage.Id;
        _contentTxt.text = TaskMessage.Describe;
        _coinTxt.text = "+" + TaskMessage.CoinReward.ToString();

        // The separator line is hidden only for the task whose Id is "1"; for example, Id "3"
        // shows it.
        _line.SetActive(!TaskMessage.Id.Equals("1"));
        UpdateTaskState();
    }

    public void UpdateTaskState()
    {
        // A state not listed here leaves the current visuals unchanged.
        switch (TaskMessage.TaskState)
        {
            case TaskState.Unfinished:
                _btnGet.SetActive(false);
                _btnAlreadyGet.SetActive(false);
                _btnGo.SetActive(true);
                _btn.interactable = true;
                break;
            case TaskState.WaitGetReward:
                _btnGo.SetActive(false);
                _btnAlreadyGet.SetActive(false);
                _btnGet.SetActive(true);
                _btn.interactable = true;
                break;
            case TaskState.HavedGetReward:
                _btnGo.SetActive(false);
                _btnGet.SetActive(false);
                _btnAlreadyGet.SetActive(true);
                // Only _btn is made non-interactable; the _uiBtn click callback stays registered.
                _btn.interactable = false;
                break;
        }
    }

    public void OnBtnClick()
    {
        _clickCallback?.Invoke(this);
    }
}
