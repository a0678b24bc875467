/*
 * Drives one combat unit each frame, steered by PlayerInput when it is the player or by
 * defaultInput otherwise. Update gates on load state, death and aggro, lets a fall take over the
 * frame, and otherwise runs input, actions, facing, interrupts, parry and invulnerability in that
 * order. Only one action runs at a time, and pressing the other button during it queues a combo.
 * Interrupts sit in a priority queue, cancel the running action and block all input until they
 * expire. Damage goes through invulnerability, a facing-based parry check, knockback, transfer
 * charge, stun and death. LoadForPlay and UnloadForPlay must pair, since they register and
 * unregister the unit with CollisionManager and Main.allEnemies.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class Unit : LevelLayerObject, IParryable, IHaveCollisionAgent
{
    /// <summary>
    /// Health is reset to this on every load; Heal may raise health one point above it.
    /// </summary>
    [SerializeField] private int maxHealth = 1;
    [SerializeField] private float mass = 1f;
    /// <summary>
    /// The serialized value is copied to baseSpeed once; each load sets speed to double baseSpeed
    /// for the player or to baseSpeed for AI.
    /// </summary>
    [SerializeField] private float speed;
    private float baseSpeed;
    private int health;
    [SerializeField] private HPBar hpBar;
    /// <summary>
    /// A non-player unit skips its whole update until the player comes within this horizontal
    /// distance; once set, aggroed stays true until the next load.
    /// </summary>
    [SerializeField] private float aggroRadius = 10f;
    private bool aggroed;
    public bool isPlayer;

    [SerializeField] private bool loadForTesting;

    /// <summary>
    /// When false, CheckForFall never starts a fall.
    /// </summary>
    [NonSerialized] public bool canFall = true;

    /// <summary>
    /// Peek gives the top-priority interrupt, whose animation plays; while the queue is non-empty,
    /// every input read returns nothing.
    /// </summary>
    private PriorityQueue<Interrupt> interrupts = new PriorityQueue<Interrupt>();
    /// <summary>
    /// Seconds left during which Damage is ignored; counted down in Update.
    /// </summary>
    private float invulnerabilityTime;

    private ObjectPool<Splat> parrySplatPool;
    private Splat currentParry;
    /// <summary>
    /// Unit direction toward the input target, taken when an action starts; it drives facing during
    /// the action, the parry splat orientation and the parry test.
    /// </summary>
    protected Vector3 actionFacing;

    /// <summary>
    /// These flags allow a combo to be queued; primaryCombo and secondaryCombo below hold the
    /// queued requests.
    /// </summary>
    protected bool usePrimaryCombo, useSecondaryCombo;

    protected bool primaryCombo, secondaryCombo;

    [NonSerialized] public string causeOfDeathCaster, causeOfDeathAction;

    [NonSerialized] public Color causeOfDeathCasterColor, causeOfDeathActionColor;

    [SerializeField] private string primaryActionString;
    [SerializeField] private Color actionTextColor;
    [SerializeField] private string secondaryActionString;
    [SerializeField] private string primaryComboString;
    [SerializeField] private string secondaryComboString;

    public Action PrimaryAction {get; protected set;}
    public Action SecondaryAction {get; protected set;}
    public Action PrimaryCombo {get; protected set;}
    public Action SecondaryCombo {get; protected set;}

    public Action CurrentAction {get; protected set;}

    /// <summary>
    /// During a fall this is the vertical acceleration in units per second squared, and it also
    /// scales the horizontal drift.
    /// </summary>
    private float fallAcceleration = 25f;
    private bool falling;
    private float fallSpeed, horizontalFallSpeed, horizontalFallDistanceTraveled;
    private Vector3 horizontalFallDirection = Vector3.zero;

    protected InputSource CurrentInput {get; private set;}
    /// <summary>
    /// AI units read from this; the player reads from PlayerInput.instance.
    /// </summary>
    protected InputSource defaultInput = new DummyInput();

    // Player only fields, would be cleaner to put them in child of this class but that would require major restructuring
    private int playerTransferCharge;
    /// <summary>
    /// A transfer is possible only when the charge equals this; AddPlayerTransferCharge clamps to
    /// it.
    /// </summary>
    private int playerMaxTransferCharge = 4;
    /// <summary>
    /// After a transfer, FinishTransfer knocks back every other unit found in this area.
    /// </summary>
    [SerializeField] private CircularSearchArea transferSearchArea = new CircularSearchArea(4f);

    [NonSerialized] public bool disabled;

    public bool dead;

    public string killName;
    public Color killNameColor;

    [SerializeField] public FacingPivotManager pivotManager;
    [SerializeField] public UnitAnimations animations;
    [SerializeField] public UnitMaterials materials;

    /// <summary>
    /// Also the default stun length, and the factor applied to knockback when a hit is parried.
    /// </summary>
    private const float stunDamageDuration = 0.75f;
    private const float stunRecoveryDuration = 0.5f;
    [SerializeField] public float parryDuration;
    private Timer stunRecoveryTimer, parryTimer;
    /// <summary>
    /// After Die, Update waits out these 3 seconds before unloading the unit.
    /// </summary>
    private Timer deathTimer = new Timer(3f);

    /// <summary>
    /// Seconds of primary charge below which the cursor charge indicator stays hidden.
    /// </summary>
    private float primaryChargeVisualCutoff = 0.125f;

    /// <summary>
    /// Applied to the facing direction before it is passed to the pivot manager; reset to identity
    /// on every load.
    /// </summary>
    public Quaternion pivotManagerRotation = Quaternion.identity;

    private readonly float parryAnimationTime = 0.25f;
    private readonly float getParriedAnimationTime = 0.5f;

    private CollisionAgent collisionAgent;

    private ObjectPool<AnimatedEffect> transferBlastPool;

    // Start is called before the first frame update
    private void Start()
    {
        if (loadForTesting)
        {
            LoadForPlay();
        }
    }

    /// <summary>
    /// Runs the base load first, then copies the serialized kill text onto all four actions, so
    /// every action must exist by this point.
    /// </summary>
    public override void LoadForPlay() 
    {
        base.LoadForPlay();

        LoadActionText();
    }

    protected override void OnFirstTimeLoadForPlay()
    {
        // Creates the objects that every later load reuses: timers, pools, the HP bar copy and the
        // collision agent. OnLoadForPlay only resets them, so this must run before it.
        base.OnFirstTimeLoadForPlay();

        stunRecoveryTimer = new Timer(stunRecoveryDuration);

        // The parry timer and splat pool exist only when parryDuration is positive; every parry
        // path checks the same condition first.
        if (parryDuration > 0)
        {
            parryTimer = new Timer(parryDuration);

            parrySplatPool = new ObjectPool<Splat>("ParrySplat", 5);
        }

        health = maxHealth;

        // Replaces the serialized prefab reference with a copy that this unit owns.
        hpBar = Instantiate(hpBar);
        hpBar.Setup(maxHealth);
        
        // The agent reads the per-frame expected distance through GetExpectedSpeed and calls
        // OnCollisionAgentMove so the HP bar follows.
        collisionAgent = new CollisionAgent(GetComponent<SphereCollider>(), transform, mass, GetExpectedSpeed, OnCollisionAgentMove);

        // Taken once, so repeated loads start from the same value instead of doubling a speed that
        // is already doubled.
        baseSpeed = speed;

        transferBlastPool = new ObjectPool<AnimatedEffect>("TransferBlast", 1);
    }

    protected void LoadActionText()
    {
        PrimaryAction.killText = primaryActionString;
        PrimaryAction.killTextColor = actionTextColor;
        SecondaryAction.killText = secondaryActionString;
        SecondaryAction.killTextColor = actionTextColor;
        PrimaryCombo.killText = primaryComboString;
        PrimaryCombo.killTextColor = actionTextColor;
        SecondaryCombo.killText = secondaryComboString;
        SecondaryCombo.killTextColor = actionTextColor;
    }

    protected override void OnLoadForPlay() 
    {
        base.OnLoadForPlay();

        disabled = false;

        aggroed = false;

        dead = false;

        // Completing the timers keeps a stun recovery or parry window from a previous life out of
        // the new one.
        stunRecoveryTimer.Complete();
        if (parryDuration > 0)
        {
            parryTimer.Complete();
        }

        // Paired with UnregisterAgent in UnloadForPlay.
        CollisionManager.instance.RegisterAgent(collisionAgent);

        health = maxHealth;
        hpBar.gameObject.SetActive(true);
        hpBar.UpdateVisual(health);

        falling = false;
        fallSpeed = 0f;
        horizontalFallSpeed = 0f;
        horizontalFallDirection = Vector3.zero;
        horizontalFallDistanceTraveled = 0f;

        collisionAgent.disabled = false;
        collisionAgent.ClearVelocity();

        pivotManagerRotation = Quaternion.identity;

        if (isPlayer)
        {
            speed = baseSpeed * 2;
            CurrentInput = PlayerInput.instance;
            // AI aggro and facing read Main.player, so it must point at the live player.
            Main.player = this;

            playerTransferCharge = 0;
            PlayerTransferBar.instance.UpdateVisual(playerTransferCharge);

            PlayerRing.instance.transform.position = transform.position;

            if (materials != null)
            {
                materials.SetPlayerMaterial();
            }
        }
        else
        {
            speed = baseSpeed;
            CurrentInput = defaultInput;
            // Removed again in UnloadForPlay or SwitchToPlayer.
            Main.allEnemies.Add(this);

            if (materials != null)
            {
                materials.SetAIMaterial(GetAIDifficulty());
            }
        }

        if (animations != null)
        {
            animations.SetWalkSpeed(speed);
            animations.SetAnimationTime("ParrySpeed", parryAnimationTime, true);
            animations.SetAnimationTime("GetParriedSpeed", getParriedAnimationTime, true);
        }
        if (pivotManager != null)
        {
            pivotManager.SetPivotsEnabled(true);
        }
    }

    public override void UnloadForPlay()
    {
        // Undoes the load: leaves collision, recycles the parry splat and actions, empties
        // interrupts and hides the HP bar.
        base.UnloadForPlay();

        CollisionManager.instance.UnregisterAgent(collisionAgent);

        if (currentParry != null)
        {
            // The splat is unparented from this unit before it goes back to its pool.
            currentParry.transform.SetParent(null);
            currentParry.Recycle();
            currentParry = null;
        }

        Recycle();
        PrimaryAction.Recycle();
        SecondaryAction.Recycle();
        if (PrimaryCombo != null)
        {
            PrimaryCombo.Recycle();
        }
        if (SecondaryCombo != null)
        {
            SecondaryCombo.Recycle();
        }
        // A fresh queue drops leftover interrupts so the next load starts uninterrupted.
        interrupts = new PriorityQueue<Interrupt>();

        hpBar.HideStun();
        hpBar.gameObject.SetActive(false);

        if (!isPlayer)
        {
            Main.allEnemies.Remove(this);   // prevents reporting missing key
        }
    }

    private void ProcessInputs()
    {
        // A transfer needs full charge and a highlighted unit other than this one: pressing Space
        // enters transfer mode, and releasing it starts the transfer.
        if (isPlayer)
        {
            if (CanTransfer() && PlayerTransferTarget.instance.currentHighlight != this && PlayerTransferTarget.instance.currentHighlight != null)
            {
                if (!Main.transferMode && Input.GetKeyDown(KeyCode.Space))
                {
                    Main.instance.SwitchToTransferMode();
                }
                if (Main.transferMode && Input.GetKeyUp(KeyCode.Space))
                {
                    StartTransfer(PlayerTransferTarget.instance.currentHighlight);
                }
            }
        }

        if (CurrentAction == null)
        {
            // If both inputs are held, the primary action wins. Movement happens only when neither
            // action starts.
            if ((GetPrimaryInput()) && PrimaryAction.Ready())
            {
                ActivatePrimaryAction();
            }
            else if (GetSecondaryInput() && SecondaryAction.Ready())
            {
                ActivateSecondaryAction();
            }
            else
            {
                Vector3 move = GetControlAxes();
                // Moves the transform directly by the input axes times speed and frame time; the
                // collision agent handles pushes separately.
                transform.position += move * speed * Time.deltaTime;

                if (pivotManager != null && move.magnitude > 0f)
                {
                    pivotManager.SetLegTargetDirection(move);
                }

                if (animations != null)
                {
                    // Axis magnitudes of 0.05 or below count as standing still, so tiny stick
                    // noise does not trigger the walk animation.
                    if (move.magnitude > 0.05f)
                    {
                        animations.SetTrigger("Walk");
                        animations.SetTrigger("Walk", false);
                    }
                    else
                    {
                        animations.SetTrigger("Idle");
                        animations.SetTrigger("Idle", false);
                    }
                }
            }
        }

        if (isPlayer)
        {
            UnityEngine.Debug.Log("GetPrimaryInput: " + GetPrimaryInput() + "GetMouseButton: " + Input.GetMouseButton(0));
        }
    }

    private void UpdateActions()
    {
        // Every action is updated each frame with its own input, even when it is not the current
        // action.
        if (PrimaryAction != null)
        {
            PrimaryAction.Update(GetPrimaryInput());
        }
        if (SecondaryAction != null)
        {
            SecondaryAction.Update(GetSecondaryInput());
        }
        if (PrimaryCombo != null)
        {
            PrimaryCombo.Update(GetPrimaryInput());
        }
        if (SecondaryCombo != null)
        {
            SecondaryCombo.Update(GetSecondaryInput());
        }

        // A press of the other button while an action runs queues the matching combo if that combo
        // is enabled.
        if (CurrentAction == PrimaryAction && GetSecondaryInput() && useSecondaryCombo)
        {
            secondaryCombo = true;
        }
        if (CurrentAction == SecondaryAction && GetPrimaryInput() && usePrimaryCombo)
        {
            primaryCombo = true;
        }

        if (CurrentAction != null)
        {
            if (CurrentAction.Done())
            {
                // A finished, uncanceled primary with a queued secondary combo starts
                // SecondaryCombo, provided SecondaryAction is ready. The same holds the other way
                // round.
                if (CurrentAction == PrimaryAction && secondaryCombo && !CurrentAction.WasCanceled())
                {
                    secondaryCombo = false;
                    if (SecondaryAction.Ready())
                    {
                        ActivateSecondaryCombo();
                        // Returning here keeps CurrentAction on the combo instead of clearing it
                        // below.
                        return;
                    }
                }
                else if (CurrentAction == SecondaryAction && primaryCombo && !CurrentAction.WasCanceled())
                {
                    primaryCombo = false;
                    if (PrimaryAction.Ready())
                    {
                        ActivatePrimaryCombo();
                        return;
                    }
                }

                // When a combo ends, the base action of the same side is canceled.
                if (CurrentAction == PrimaryCombo)
                {
                    PrimaryAction.Cancel();
                }

                if (CurrentAction == SecondaryCombo)
                {
                    SecondaryAction.Cancel();
                }

                CurrentAction = null;
            }
        }
    }

    private void UpdateActionVisuals()
    {
        // Only the player shows the charge cursor and the cooldown icons.
        if (isPlayer)
        {
            // Elapsed channel time. For example, a ratio of 0.75 with a 1-second maximum gives a
            // chargeTime of 0.25.
            float chargeTime = (1f - PrimaryAction.GetTimeRatio(ActionStage.Type.Channel)) * PrimaryAction.GetMaxTime(ActionStage.Type.Channel);
            if (PrimaryAction.Charging() && chargeTime > primaryChargeVisualCutoff)
            {
                Main.mouseTarget.gameObject.SetActive(true);
                Main.mouseTarget.transform.position = Input.mousePosition;
                // Size is the square root of the charge fraction past the cutoff. With 0.25
                // charged, a 1-second maximum and a 0.125 cutoff: sqrt(0.125 / 0.875) ≈ 0.38.
                Main.mouseTarget.SetSize(Mathf.Sqrt((chargeTime - primaryChargeVisualCutoff) / (PrimaryAction.GetMaxTime(ActionStage.Type.Channel) - primaryChargeVisualCutoff)));
            }
            else
            {
                Main.mouseTarget.gameObject.SetActive(false);
            }

            Main.instance.leftAbilityIcon.UpdateFill(PrimaryAction.GetTimeRatio(ActionStage.Type.Cooldown));
            Main.instance.rightAbilityIcon.UpdateFill(SecondaryAction.GetTimeRatio(ActionStage.Type.Cooldown));
        }
    }

    public void AddInterrupt(Interrupt newInterrupt, float priority)
    {
        // Dead units take no interrupts, so a death animation is never overridden.
        if (dead)
        {
            return;
        }

        // Any interrupt cancels the running action, even when a higher-priority interrupt keeps
        // its own animation on top.
        if (CurrentAction != null)
        {
            CurrentAction.Cancel();
            CurrentAction = null;
        }
        
        interrupts.Add(newInterrupt, priority);
        
        if (newInterrupt == interrupts.Peek())  // if this is the new animated interrupt
        {
            if (animations != null)
            {
                animations.SwitchTo("Base Layer." + newInterrupt.animationName, true);
                animations.SwitchTo("Base Layer." + newInterrupt.animationName, false);
            }
        }
    }

    private void UpdateInterrupts()
    {
        // Tracks the stun state and the top animation from before expired interrupts are removed,
        // so it can react to changes afterwards.
        bool wasStunned = Stunned();
        if (interrupts.Count > 0)
        {
            string currentAnim = interrupts.Peek().animationName;
            // Drops each interrupt whose Update returns false. The callback then shows Idle if the
            // queue emptied, or the new top animation if it differs.
            interrupts.Remove(a => !a.Update(),
                a => 
                {
                    if (interrupts.Count == 0)
                    {
                        if (animations != null)
                        {
                            animations.SwitchTo("Base Layer.Idle", true);
                            animations.SwitchTo("Base Layer.Idle", false);
                        }
                    }
                    else if (interrupts.Peek().animationName != currentAnim && animations != null)
                    {
                        if (animations != null)
                        {
                            animations.SwitchTo(interrupts.Peek().animationName, true);
                            animations.SwitchTo(interrupts.Peek().animationName, false);
                        }
                    }
                }
            );
        }

        if (wasStunned && !Stunned())
        {
            // if the stunning interrupt just left, activate and show the recovery timer
            stunRecoveryTimer.Activate(false);
            hpBar.ShowStunRecovery();
        }

        // While the recovery timer runs, Damage will not stun again; when it finishes, the stun
        // display is hidden.
        if (!stunRecoveryTimer.done)
        {
            stunRecoveryTimer.TimerUpdate();

            if (stunRecoveryTimer.done)
            {
                hpBar.HideStun();
            }
        }
    }

    private void UpdateParry()
    {
        // Closes the parry window and recycles the splat once the parry timer runs out.
        if (!parryTimer.done)
        {
            parryTimer.TimerUpdate();
            if (parryTimer.done)
            {
                StopParrying();
            }
        }
    }

    private void UpdateInvulnerability()
    {
        if (invulnerabilityTime > 0) 
        {
            invulnerabilityTime -= Time.deltaTime;
        }
    }

    public void AddInvulnerability(float amount)
    {
        // Max keeps a shorter grant from cutting a longer one: granting 0.3 while 1.0 remains
        // leaves 1.0.
        invulnerabilityTime = Mathf.Max(amount, invulnerabilityTime);
    }

    private void CheckForFall()
    {
        if (falling || !canFall)
        {
            return;
        }

        // Casts 10 units down from one unit above the position against terrain; a miss means no
        // ground is underneath, so a fall starts.
        if (!Physics.Raycast(transform.position + Vector3.up, Vector3.down, 10f, LayerLibrary.terrainLayer))
        {
            falling = true;
            // A falling unit leaves collision and drops any running action; a falling player also
            // disables all enemies.
            collisionAgent.disabled = true;

            if (CurrentAction != null)
            {
                CurrentAction.Cancel();
                CurrentAction = null;
            }
            if (isPlayer)
            {
                Main.instance.DisableAllEnemies();
            }

            RaycastHit[] hits = Physics.SphereCastAll(transform.position + Vector3.up, collisionAgent.GetColliderRadius(), Vector3.down, 10f, LayerLibrary.terrainLayer);
            horizontalFallDirection = Vector3.zero;
            for (int i = 0; i < hits.Length; i++)
            {
                // Sums vectors from each terrain object touched by the sphere cast toward the
                // unit, so the flattened result points away from the edge. With no hits it stays
                // zero and there is no drift.
                horizontalFallDirection += transform.position - hits[i].transform.position;
            }
            horizontalFallDirection.y = 0;
            horizontalFallDirection.Normalize();
            horizontalFallSpeed = 2f;
        }
    }

    private void UpdateFall()
    {
        // Vertical speed grows by 25 per second: after 0.5 seconds of falling it is 12.5.
        fallSpeed += fallAcceleration * Time.deltaTime;
        transform.position += Vector3.down * fallSpeed * Time.deltaTime;

        if (horizontalFallDirection.magnitude > 0)
        {
            // The horizontal drift accelerates at twice the fall rate until it has covered one
            // collider radius, then slows at half the rate down to zero.
            if (horizontalFallDistanceTraveled <= collisionAgent.GetColliderRadius())
            {
                horizontalFallSpeed += fallAcceleration * Time.deltaTime * 2;
            }
            else
            {
                horizontalFallSpeed = Mathf.Max(0f, horizontalFallSpeed - fallAcceleration * Time.deltaTime / 2);
            }
            horizontalFallDistanceTraveled += horizontalFallSpeed * Time.deltaTime;
            transform.position += horizontalFallDirection * horizontalFallSpeed * Time.deltaTime;
        }

        // Below a height of -3 the unit unloads with the fall cause-of-death text.
        if (transform.position.y < -3f)
        {
            causeOfDeathCaster = "You didn't";
            causeOfDeathAction = "fall far from the tree.";
            causeOfDeathCasterColor = new Color(1, 1, 1, 1);
            causeOfDeathActionColor = new Color(1, 1, 1, 1);

            UnloadForPlay();
        }
    }

    // Update is called once per frame
    private void Update()
    {
        if (!LoadedForPlay || disabled)
        {
            // LoadedForPlay means the Unit will be active as an enemy or player
            return;
        }

        // A dead unit only counts down its death timer, then unloads.
        if (dead)
        {
            deathTimer.TimerUpdate();

            if (deathTimer.done)
            {
                UnloadForPlay();
            }
            return;
        }

        if (!isPlayer && !aggroed)
        {
            // GetPosition flattens both positions to y = 0, so this is a horizontal distance.
            if (Vector3.Distance(GetPosition(), Main.player.GetPosition()) < aggroRadius)
            {
                aggroed = true;
            }
            else
            {
                return;
            }
        }

        CheckForFall();
        // A falling unit does nothing else that frame.
        if (falling)
        {
            UpdateFall();
            return;
        }

        // Inputs run before actions, so an action started this frame gets its first update this
        // frame.
        ProcessInputs();
        UpdateActions();
        UpdateActionVisuals();

        if (pivotManager != null && !Interrupted())
        {
            Vector3 target = (isPlayer || !aggroed) ? CurrentInput.GetActionTarget() : Main.player.GetPosition();
            // During an action the unit keeps its captured facing; otherwise it looks toward its
            // target, and an aggroed AI always targets the player's position.
            Vector3 direction = (CurrentAction != null) ? actionFacing : (target - GetPosition()).normalized;
            pivotManager.SetTargetDirection(pivotManagerRotation * direction);
        }

        UpdateInterrupts();
        if (parryDuration > 0)
        {
            UpdateParry();
        }

        UpdateInvulnerability();
    }

    public void OnCollisionAgentMove()
    {
        hpBar.Follow(transform);
    }

    /// <summary>
    /// Clamped at the maximum: a charge of 3 plus 2 gives 4.
    /// </summary>
    public void AddPlayerTransferCharge(int amount)
    {
        playerTransferCharge = Mathf.Min(playerMaxTransferCharge, playerTransferCharge + amount);
        PlayerTransferBar.instance.UpdateVisual(playerTransferCharge);
    }

    public bool CanTransfer()
    {
        // True only when the charge is exactly full.
        return playerTransferCharge == playerMaxTransferCharge;
    }

    public void ResetAllAbilities()
    {
        // Cancels all actions, including combos, then recycles the two base actions.
        PrimaryAction.Cancel();
        SecondaryAction.Cancel();
        if (PrimaryCombo != null)
        {
            PrimaryCombo.Cancel();
        }
        if (SecondaryCombo != null)
        {
            SecondaryCombo.Cancel();
        }

        PrimaryAction.Recycle();
        SecondaryAction.Recycle();
    }

    private void StartTransfer(Unit newPlayer)
    {
        // Called on the current player. It empties the charge and grants 1000 seconds of
        // invulnerability, which FinishTransfer clears on that same unit.
        Main.instance.SwitchTimeBackToNormal();
        PlayerRing.instance.StartTransfer(newPlayer);
        PlayerTransferBar.instance.UpdateVisual(0);
        playerTransferCharge = 0;
        AddInvulnerability(1000f);
    }

    public void FinishTransfer()
    {
        // Called on the target. Main.player still refers to the old player here, so the old player
        // gets this unit's AI difficulty and loses its invulnerability. SwitchToPlayer must come
        // after, because it reassigns Main.player.
        Main.player.SetAI(GetAIDifficulty());
        Main.player.SwitchToAI(GetAIDifficulty());
        Main.player.invulnerabilityTime = 0f;
        SwitchToPlayer();
        playerTransferCharge = 0;
        Heal(1);
        ResetAllAbilities();

        List<Unit> hits = transferSearchArea.GetTargets(GetPosition(), Vector3.zero, 1f);
        foreach (var hit in hits)
        {
            if (hit != this)
            {
                // Every other unit in range takes zero damage but a knockback of 12 away from this
                // unit, which can also stun it. One blast effect is placed per hit.
                hit.Damage(0, null, this, null, (hit.GetPosition() - GetPosition()).normalized * 12f);
                transferBlastPool.Give().transform.position = GetPosition();
            }
        }
    }

    public void Heal(int healing)
    {
        // Capped at one above maxHealth: with a maximum of 3, health 3 healed by 1 becomes 4.
        health = Mathf.Min(health + healing, maxHealth + 1);
        hpBar.UpdateVisual(health);
    }

    public void Damage(int damage, Action castingAction, Unit caster, IParryable parryable, Vector3 velocity)
    {
        // Invulnerable or dead units ignore damage, and so does the player while transfer mode is
        // on.
        if (invulnerabilityTime > 0 || dead)
        {
            return;
        }
        
        if (isPlayer && Main.transferMode)
        {
            return;
        }

        // A parry needs an open parry window, a parryable source and a source direction opposite
        // the facing. For example, facing (0,0,1) against an attacker facing (0,0,-1) gives a dot
        // of -1, so the hit is parried. A parried hit deals no damage and takes only 0.75 of the
        // knockback.
        if (parryDuration > 0 && !parryTimer.done && parryable != null && Vector3.Dot(actionFacing, parryable.GetParryDirection()) < 0)
        {
            StopParrying();
            AddInterrupt(new Interrupt("Parry", parryAnimationTime), Interrupt.parryPriority);
            PrimaryAction.Recycle();
            parryable.GetParried();
            collisionAgent.AddVelocity(velocity * stunDamageDuration);
            return;
        }

        collisionAgent.AddVelocity(velocity);

        if (caster != null && caster.isPlayer)
        {
            // The player caster's charge gain is capped by the health left: 3 damage against 1
            // health adds 1.
            caster.AddPlayerTransferCharge(Mathf.Min(health, damage));
        }
        if (isPlayer)
        {
            // Each point of damage to the player removes 2 from the level time.
            Main.instance.ShortenLevelTime(2 * damage);
        }

        health -= damage;
        hpBar.UpdateVisual(health);

        // A hit stuns only when the unit is not stunned already and its stun recovery has
        // finished.
        if (!Stunned() && stunRecoveryTimer.done)
        {
            AddStun();
        }
        
        if (health <= 0)
        {
            // Without a caster, the cause-of-death name is blank and both colors are black.
            causeOfDeathCaster = caster == null ? "" : caster.killName;
            causeOfDeathCasterColor = caster == null ? new Color(0, 0, 0) : caster.killNameColor;
            causeOfDeathAction = caster == null ? null : castingAction.killText;
            causeOfDeathActionColor = caster == null ? new Color(0, 0, 0) : castingAction.killTextColor;

            Die();
        }
    }

    public virtual void Die()
    {
        // Starts the 3-second timer after which Update unloads the unit.
        dead = true;
        deathTimer.Activate(false);

        if (animations != null)
        {
            animations.SwitchTo("Death", true);
            animations.SwitchTo("Death", false);
        }
        if (pivotManager != null)
        {
            // Copies the pivot's current rotation to the body and points the legs forward, so the
            // death pose keeps the unit's last facing.
            SetRotation(pivotManager.GetRotation());
            pivotManager.SetLegTargetDirection(pivotManager.GetRotation() * Vector3.forward);
        }
    }

    // control methods

    public bool Interrupted()
    {
        return interrupts.Count > 0;
    }



    private bool GetPrimaryInput()
    {
        // While interrupted, each input getter returns nothing, so interrupts block both actions
        // and movement.
        if (Interrupted())
        {
            return false;
        }
        return CurrentInput.GetPrimaryInput();
    }

    private bool GetSecondaryInput()
    {
        if (Interrupted())
        {
            return false;
        }
        return CurrentInput.GetSecondaryInput();
    }

    private Vector3 GetControlAxes()
    {
        if (Interrupted())
        {
            return Vector3.zero;
        }
        return CurrentInput.GetControlAxes();
    }

    protected virtual void ActivatePrimaryAction()
    {
        CurrentAction = PrimaryAction;

        // Takes the facing from the input target. Units with a parry duration also open their
        // parry window with the primary action.
        actionFacing = (CurrentInput.GetActionTarget() - transform.position).normalized;
        SetRotation(Quaternion.LookRotation(actionFacing, Vector3.up));
        if (pivotManager != null)
        {
            pivotManager.SetLegTargetDirection(actionFacing);
        }

        if (parryDuration > 0)
        {
            StartParrying();
        }
    }

    protected virtual void ActivateSecondaryAction()
    {
        CurrentAction = SecondaryAction;

        actionFacing = (CurrentInput.GetActionTarget() - transform.position).normalized;
        if (pivotManager != null)
        {
            pivotManager.SetLegTargetDirection(actionFacing);
        }
        SetRotation(Quaternion.LookRotation(actionFacing, Vector3.up));
    }

    public void SetRotation(Quaternion newRotation)
    {
        // Saves the pivot rotations and restores them around the body rotation, so the pivots keep
        // their current rotations while the body turns.
        if (pivotManager != null)
        {
            pivotManager.SavePivotRotations();
        }
        transform.rotation = newRotation;
        if (pivotManager != null)
        {
            pivotManager.RestorePivotRotations();
        }
    }

    protected virtual void ActivatePrimaryCombo()
    {
        CurrentAction = PrimaryCombo;
    }

    protected virtual void ActivateSecondaryCombo()
    {
        CurrentAction = SecondaryCombo;
    }

    public void SwitchToPlayer()
    {
        isPlayer = true;
        CurrentInput = PlayerInput.instance;
        Main.allEnemies.Remove(this);
        Main.player = this;

        // Doubles speed, and SwitchToAI halves it, so a round trip restores the original value.
        speed *= 2;

        if (materials != null)
        {
            materials.SetPlayerMaterial();
        }
    }

    public void SwitchToAI(int materialsIndex = -1)
    {
        isPlayer = false;
        CurrentInput = defaultInput;
        Main.allEnemies.Add(this);

        speed /= 2;

        if (materials != null)
        {
            materials.SetAIMaterial(materialsIndex);
        }
    }

    // STATUSES
    // statuses begin with add or start, have durations, and may have an associated animation

    public void AddStun(float stunDuration = stunDamageDuration)
    {
        hpBar.ShowStun();
        AddInterrupt(new Interrupt("Stun", stunDuration), Interrupt.stunPriority);
    }

    /// <summary>
    /// The splat is parented to the unit so it moves with it, and it is turned along actionFacing.
    /// </summary>
    public void StartParrying()
    {
        parryTimer.Activate(false);
        currentParry = parrySplatPool.Give();
        currentParry.transform.SetParent(transform);
        currentParry.Place(transform.position, Quaternion.LookRotation(actionFacing, Vector3.up), 1.25f, null);

        animations.SetTrigger("Primary");
    }

    private void StopParrying()
    {
        parryTimer.Complete();
        currentParry.transform.SetParent(null);
        currentParry.Recycle();
        currentParry = null;
    }

    public Vector3 GetParryDirection()
    {
        return actionFacing;
    }

    public void GetParried()
    {

        // The action in its Execute stage is the one parried, checking the primary first. The
        // get-parried interrupt then blocks the unit.
        if (PrimaryAction.CheckStageType(ActionStage.Type.Execute))
        {
            PrimaryAction.Parry();
        }
        else if (SecondaryAction.CheckStageType(ActionStage.Type.Execute))
        {
            SecondaryAction.Parry();
        }
        CurrentAction = null;

        AddInterrupt(new Interrupt("GetParried", getParriedAnimationTime), Interrupt.getParriedPriority);
    }

    public bool Stunned()
    {
        // A stun is recognised only by its animation name.
        return interrupts.Contains(a => a.animationName == "Stun");
    }

    public float GetExpectedSpeed()
    {
        // The distance the unit may move this frame, read by the collision agent.
        return speed * Time.deltaTime;
    }

    public CollisionAgent GetCollisionAgent()
    {
        return collisionAgent;
    }

    public float GetReactionTime()
    {
        if (isPlayer)
        {
            return 0;
        }
        // The AI's input must be a Behavior; its reaction frames count as 0.02 seconds each, so 10
        // frames give 0.2 seconds.
        return ((Behavior)CurrentInput).reactionTimeInFrames * 0.02f;
    }

    public Vector3 GetPosition()
    {
        // Flattened to y = 0, so distances and directions built from it are horizontal.
        return new Vector3(transform.position.x, 0f, transform.position.z);
    }

    public Vector3 GetExpectedTravel(float timeHorizon)
    {
        // Movement expected from the input axes plus the knockback travel the collision agent
        // predicts over the same time.
        return (CurrentInput.GetControlAxes() * (speed) * timeHorizon) + GetCollisionAgent().ExpectedTravel(timeHorizon);
    }

    public virtual int GetAIDifficulty()
    {
        return 0;   // though child classes are meant to override, method can't be abstract as it is called on parent class
    }

    public virtual void SetAI(int difficulty)
    {
        // the method itself does nothing, any child class that implements a difficulty needs to use a different Behavior from parent
    }
}
