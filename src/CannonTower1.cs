// A cannon tower of grade 3 and up; it fires what its skills name (bombs, mines).
public class CannonTower1 : CannonTower
{
}
