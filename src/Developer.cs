/*
 * Exposes a compile-time constant flag, false here, through the read-only IsDeveloper property.
 */
namespace Competitive
{
  public static class Developer
  {
    private const bool developer = false;
    public static bool IsDeveloper
    {
      get
      {
        return Developer.developer;
      }
    }
  }
}
