/*
 * Tracks hit points against a maximum, plus a flat armor value. Damage is reduced by armor, which
 * piercing can lower, and reports whether HP reached zero. AddHP clamps the result, but SetHP and
 * SetInitialHP do not.
 */
using UnityEngine;

public class Health
{
    private int initialHP;

    private int currentHP;

    private int armorValue;

    public Health()
    {
        this.initialHP = 0;
        this.currentHP = 0;
        this.armorValue = 0;
    }

    public Health(int hp, int arm)
    {
        this.initialHP = hp;
        this.currentHP = hp;
        this.armorValue = arm;
    }

    public int GetHP()
    {
        return this.currentHP;
    }

    public int GetArmor()
    {
        return this.armorValue;
    }

    public int GetInitialHP()
    {
        return this.initialHP;
    }

    public float GetRemainingHP()
    {
        // For example, 30 of 120 gives 0.25.
        return (float)this.currentHP / (float)this.initialHP;
    }

    public void SetHP(int h)
    {
        this.currentHP = h;
    }

    public void SetInitialHP(int h)
    {
        this.initialHP = h;
    }

    public void SetFullHP(int h)
    {
        this.currentHP = h;
        this.initialHP = this.currentHP;
    }

    public void SetArmor(int a)
    {
        this.armorValue = a;
    }

    public void AddHP(int v)
    {
        // Keeps the result between 0 and initialHP: with a maximum of 100, 90 + 25 gives 100, and
        // 10 - 40 gives 0.
        this.currentHP = Mathf.Min(this.initialHP, Mathf.Max(0, this.currentHP + v));
    }

    public void AddArmor(int v)
    {
        this.armorValue = this.armorValue + v;
    }

    public bool DealDamage(int d)
    {
        return this.DealDamage(d, 0);
    }

    public bool DealDamage(int d, int p)
    {
        // With armor 5 and piercing 2, 3 armor applies, so 10 damage deals 7. A hit of 2 against
        // armor 5 still deals 1.
        int effectiveArmor = Mathf.Max(0, this.armorValue - p);
        d = Mathf.Max(1, d - effectiveArmor);
        this.currentHP = this.currentHP - d;
        // HP is floored at 0, and true signals the hit that brought it there.
        if (this.currentHP <= 0)
        {
            this.currentHP = 0;
            return true;
        }
        return false;
    }

    public void Repair()
    {
        this.currentHP = this.initialHP;
    }
}
