using System.Collections.Generic;

// A pet fighting beside the heroes; pets are paused and sped up apart from the other units.
public class PetProc : Agent
{
    static List<PetProc> s_listPet = new List<PetProc>();

    public static void set_game_pause_pet(bool _pause)
    {
        PetProc[] pets = s_listPet.ToArray();
        for (int i = 0; i < pets.Length; i++)
        {
            if (pets[i] == null) continue;
            if (_pause) pets[i].pause();
            else pets[i].resume(true);
        }
    }

    protected override void enable_unit()
    {
        base.enable_unit();
        s_listPet.Add(this);
    }

    protected override void disable_unit()
    {
        s_listPet.Remove(this);
    }
}
