using UnityEngine;
using UnityEngine.Experimental.Rendering.Universal;

/// <summary>
/// Persistent singleton that runs the alarm: light colour, blinking phases, alarm text and player
/// light, and the rolling chance.
/// </summary>
public class LightManager : MonoBehaviour
{
    public static LightManager LightInstance;

    private bool alarmActive;
    private float timeUntilAlarmSwitch;
    [SerializeField] public float alarmInactiveTime;
    [SerializeField] public float alarmActiveTime;

    private Animator animator;
    private Light2D lightComponent;

    [field: SerializeField] public bool AlarmStateActive { get; private set; }
    [field: SerializeField] public Color AlarmColor { get; private set; }
    [field: SerializeField] public Color DefaultColor { get; private set; }
    [field: SerializeField] public Color AlarmGlobalColor { get; private set; }

    [field: SerializeField] public float AlarmActivationChance { get; private set; }
    [SerializeField] private float alarmActivationChanceIncrement;
    public bool CanAlarmBeRolled { get; set; }

    // can a alarm start rolling at the beginning of the game?
    // if this is false then it prevents alarms being rolled at the beginning of the game
    [SerializeField] private bool CanRollAlarmOnStart;

    private void Awake()
    {
        if (LightInstance == null)
        {
            LightInstance = this;
            DontDestroyOnLoad(this);
        }
        else if (LightInstance != this)
        {
            Destroy(gameObject);
        }
    }

    private void Start()
    {
        animator = GetComponent<Animator>();
        lightComponent = GetComponent<Light2D>();

        CanAlarmBeRolled = CanRollAlarmOnStart;
    }

    private void Update()
    {
        if (this.AlarmStateActive)
        {
            // activate alarm text
            GameObject.Find("Canvas").transform.Find("Alarm Text").gameObject.SetActive(true);
            // activate player light
            GameObject.Find("hero1").transform.Find("PlayerLight").gameObject.SetActive(true);

            // Alternates between alarmActiveTime and alarmInactiveTime phases on scaled time; the
            // alarm sound plays only when the light turns on.
            if (this.timeUntilAlarmSwitch <= 0)
            {
                if (this.alarmActive)
                {
                    animator.Play("turnOff");
                    this.timeUntilAlarmSwitch = this.alarmInactiveTime;
                }
                else
                {
                    SoundManager.Instance.playSound(SoundManager.Sound.alarm, GameObject.Find("hero1").transform.position);
                    animator.Play("turnOn");
                    this.timeUntilAlarmSwitch = this.alarmActiveTime;
                }
                this.alarmActive = !this.alarmActive;
            }
            this.timeUntilAlarmSwitch -= Time.deltaTime;
        }


    }

    public void activateAlarm()
    {
        SoundManager.Instance.playSound(SoundManager.Sound.activateAlarm, GameObject.Find("hero1").transform.position);
        AlarmStateActive = true;
        this.alarmActive = false;
        // Begins in the off phase, so the first turnOn comes after alarmInactiveTime.
        this.timeUntilAlarmSwitch = this.alarmInactiveTime;
        lightComponent.color = this.AlarmColor;

        animator.Play("turnOff");

        // deactivateAlarm halves this back.
        LevelInfo.Instance.lightBarrelSpawnFactor *= 2;

        // After any alarm, rolling stays allowed even if CanRollAlarmOnStart was false.
        this.CanAlarmBeRolled = true;
        // Each alarm makes the next one more likely, capped at 1.
        this.AlarmActivationChance = Mathf.Clamp01(this.AlarmActivationChance + this.alarmActivationChanceIncrement);
    }

    public void deactivateAlarm()
    {
        AlarmStateActive = false;
        lightComponent.color = this.DefaultColor;
        animator.Play("idle");

        // deactivate alarm text
        GameObject.Find("Canvas").transform.Find("Alarm Text").gameObject.SetActive(false);

        LevelInfo.Instance.lightBarrelSpawnFactor /= 2;

        // deactivate player light
        GameObject.Find("hero1").transform.Find("PlayerLight").gameObject.SetActive(false);
    }

    public bool rollForAlarm()
    {
        if (!this.CanAlarmBeRolled)
        {
            return false;
        }

        if (AlarmStateActive)
        {
            return false;
        }

        float rand = Random.value;

        // Random.value is in [0, 1]. A chance of 0 never triggers, and no roll is made while an
        // alarm is already active.
        if (this.AlarmActivationChance > rand)
        {
            this.activateAlarm();
            return true;
        }

        return false;
    }




}
