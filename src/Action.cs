/*
 * Runs an ability as a cycle of ActionStage objects. The cycle starts at a Ready stage, passes
 * through the given stages in order and wraps back to Ready. Activate hands the aim to every stage
 * and leaves Ready. Update is then called each frame: it spends the frame's time on the current
 * stage's timer, carries leftover time into the next stage, and lets held input end Channel and
 * Hold stages. Cancel and Parry jump straight to a Cooldown or Ready stage. The query methods read
 * stage state through a map of stages grouped by type.
 */
using System.Collections.Generic;
using UnityEngine;
public class Action {
    public string killText;
    public Color killTextColor;

    List<ActionStage> stages;
    ActionStage currentStage;
    int stageIndex;
    /// <summary>
    /// Stages are grouped by type in list order, so index i within a type is the i-th stage of that
    /// type. CheckStage, GetStageIndexWithinType and the indexed timer queries depend on this.
    /// </summary>
    Dictionary<ActionStage.Type, List<ActionStage>> stagesByType = new Dictionary<ActionStage.Type, List<ActionStage>>();

    bool canceled;

    Unit caster;



    public Action(Unit caster, params ActionStage[] stages){
        this.caster = caster;
        this.stages = new List<ActionStage>();
        int largestStageType = 0;
        // At least one stage must be given, because stages[0] is read without a check. When the
        // first stage is not Ready, a Ready stage with no timer is put in front, so index 0 always
        // holds a Ready stage.
        if (stages[0].type != ActionStage.Type.Ready){
            this.stages.Add(new ActionStage(ActionStage.Type.Ready, -1)); 
        }

        for (int i = 0; i < stages.Length; i++){
            largestStageType = Mathf.Max((int)(stages[i].type), largestStageType);
            this.stages.Add(stages[i]);
        }

        for (int i = 0; i < this.stages.Count; i++){
            if(!stagesByType.ContainsKey(this.stages[i].type)){
                stagesByType[this.stages[i].type] = new List<ActionStage>();
            }
            stagesByType[this.stages[i].type].Add(this.stages[i]);
        }

        // The action starts idle at index 0, the Ready stage, and stageIndex starts at 0 to match.
        currentStage = this.stages[0];

        foreach(ActionStage stage in this.stages){
            stage.SetCastingAction(this);
        }
    }

    private void AdvanceStage(){
        currentStage.OnFinish();

        // The modulo wraps the last stage back to index 0, the Ready stage. For example, with four
        // stages, index 3 becomes 0.
        stageIndex = (stageIndex + 1) % stages.Count;

        currentStage = stages[stageIndex];
        currentStage.OnStart();
        // The Ready stage may have no timer, so the method returns before touching it. Reaching
        // Ready also clears the canceled flag, so a fresh cycle starts uncanceled.
        if (currentStage.type == ActionStage.Type.Ready) {canceled = false; return;}
        currentStage.timer.Activate(false);
    }

    public void Activate(Vector3 position, Vector3 direction){
        foreach(ActionStage stage in stages){
            stage.Activate(position, direction);
        }
        AdvanceStage();
    }

    public void Update(bool input){
        float timeDelta = Time.deltaTime;
        // Time left over is carried across stages. The stage gets the part of timeDelta its timer
        // took (timeDelta minus the remainder), and the remainder feeds the next pass. The loop
        // ends at Ready or when nothing is left.
        while(currentStage.type != ActionStage.Type.Ready && timeDelta > 0){
            currentStage.timer.AddTime(-timeDelta);
            currentStage.Update(timeDelta - currentStage.timer.GetRemainder(), currentStage.timer.GetTime(), currentStage.timer.GetMaxTime());
            timeDelta = currentStage.timer.GetRemainder();

            // Input is checked after each stage's update, so releasing input is noticed on the
            // same pass as the time it ended in.
            TryAdvanceStage(input);

        }
    }

    private void TryAdvanceStage(bool input){
        // Released input cancels a Channel stage but moves a Hold stage on at once. Any other
        // stage waits for its timer to finish.
        if(!input && currentStage.type == ActionStage.Type.Channel){
            this.Cancel();
            return;    
        }

        if(!input && currentStage.type == ActionStage.Type.Hold){
            AdvanceStage();
            return;
        }

        if (currentStage.timer.done){
            AdvanceStage();
        }

    }
    
    public void Cancel(){
        // OnCancel reaches every stage from index 0 through the current one, so components of
        // earlier stages can undo what they began. The current stage gets no OnFinish.
        for (int i = 0; i <= stageIndex; i++){
            stages[i].OnCancel();
        }
        // Cancel lands on the first Cooldown stage if the action has one, and otherwise on the
        // first Ready stage.
        if (stagesByType.ContainsKey(ActionStage.Type.Cooldown)) {
            currentStage = stagesByType[ActionStage.Type.Cooldown][0];
        } else {
            currentStage = stagesByType[ActionStage.Type.Ready][0];
        }
        currentStage.OnStart();

        if (currentStage.timer != null) {
            currentStage.timer.Activate(false);
        }
        // stageIndex is synced to the stage jumped to, so the next AdvanceStage continues from
        // there.
        stageIndex = stages.IndexOf(currentStage);
        

        canceled = true;

        if (caster.animations != null) {
            caster.animations.SwitchTo("Base Layer.Idle", true);
            caster.animations.SwitchTo("Base Layer.Idle", false);
        }
    }

    public bool WasCanceled(){
        return canceled;
    }

    public bool CheckStageType(ActionStage.Type type){
        return currentStage.type == type;
    }

    public bool CheckStage(ActionStage.Type type, int index){
        // The check is true only when the current stage is the index-th stage of that type. With
        // stages Ready, Execute, Execute, CheckStage(Execute, 1) is true only while the second
        // Execute runs.
        return stagesByType.ContainsKey(type) && stagesByType[type].Count > index && currentStage == stagesByType[type][index];
    }

    public int GetStageIndexWithinType(){
        return stagesByType[currentStage.type].IndexOf(currentStage);
    }

    public bool Charging(){
        return currentStage.type == ActionStage.Type.Channel || currentStage.type == ActionStage.Type.Hold;
    }

    public bool ReadyOrChannel(){
        return currentStage.type == ActionStage.Type.Ready || currentStage.type == ActionStage.Type.Channel;
    }

    public bool Ready(){
        return currentStage.type == ActionStage.Type.Ready;
    }

    public bool Done(){
        return currentStage.type == ActionStage.Type.Cooldown || currentStage.type == ActionStage.Type.Ready;
    }

    public float GetTimeRatio(ActionStage.Type type){
        float time = GetTime(type);
        float maxTime = GetMaxTime(type);

        // When the action has no stage of this type, both values are 0, and the float division
        // gives NaN.
        return time / maxTime;
    }

    /// <summary>
    /// Every stage of the requested type must have a timer, because each one's timer is read.
    /// </summary>
    public float GetMaxTime(ActionStage.Type type){
        if (!stagesByType.ContainsKey(type)){return 0;}
        float maxTime = 0f;
        for (int i = 0; i < stagesByType[type].Count; i++){
            maxTime += stagesByType[type][i].timer.GetMaxTime();
        }
        return maxTime;
    }

    public float GetTime(ActionStage.Type type){
        if (!stagesByType.ContainsKey(type)){return 0;}
        float time = 0;
        for (int i = 0; i < stagesByType[type].Count; i++){
            time += stagesByType[type][i].timer.GetTime();
        }
        return time;
    }

    public float GetTimeRatio(ActionStage.Type type, int i){
        if (!stagesByType.ContainsKey(type) || stagesByType[type].Count <= i){return 0;}
        return stagesByType[type][i].timer.GetTimeRatio();
    }
    public float GetMaxTime(ActionStage.Type type, int i){
        if (!stagesByType.ContainsKey(type) || stagesByType[type].Count <= i){return 0;}
        return stagesByType[type][i].timer.GetMaxTime();
    }
    public float GetTime(ActionStage.Type type, int i){    
        if (!stagesByType.ContainsKey(type) || stagesByType[type].Count <= i){return 0;}
        return stagesByType[type][i].timer.GetTime();
    }

    /// <summary>
    /// Hold and Execute report 0. Ready and Cooldown report the full Channel time. During a Channel
    /// stage, the summed timer time of all Channel stages is reported.
    /// </summary>
    public float RemainingChargeTime(){
        if (currentStage.type == ActionStage.Type.Hold || currentStage.type == ActionStage.Type.Execute){
            return 0;
        } else if (currentStage.type != ActionStage.Type.Channel){
            return GetMaxTime(ActionStage.Type.Channel);
        } else {
            return GetTime(ActionStage.Type.Channel);
        }
    }

    static float parryCooldown = 1.5f;
    /// <summary>
    /// Parry first cancels. If that lands on a Cooldown stage, parryCooldown seconds are added to
    /// its timer, and only the landed stage gets OnParry.
    /// </summary>
    public void Parry(){
        Cancel();
        if (currentStage.type == ActionStage.Type.Cooldown){
            currentStage.timer.AddTime(parryCooldown);
        }
        currentStage.OnParry();

    }

    /// <summary>
    /// Recycle returns to Ready without the cancel path's animation switch. Every stage's timer is
    /// completed and every stage's components get OnCancel.
    /// </summary>
    public void Recycle(){
        currentStage = stagesByType[ActionStage.Type.Ready][0];
        currentStage.OnStart();
        stageIndex = stages.IndexOf(currentStage);
        foreach(ActionStage stage in stages){
            stage.Recycle();
        }
    }
}
