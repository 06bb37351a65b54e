/*
 * A public class with no fields or logic, only an empty constructor.
 */
namespace Entidades
{
public class EquipamientoRevisar
{
  public EquipamientoRevisar()
  {
  }
}
}
