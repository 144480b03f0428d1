/*
 * Wraps a native client-context pointer as a comparable value. Equality, hashing and text all use
 * the pointer value, and implicit conversions hand it to native calls as IntPtr or to maps as
 * Int64.
 */
using System;

namespace lanlador
{
public class Cltpctxt
{
  IntPtr m_p;

  unsafe internal Cltpctxt(void *p)
  {
    m_p=new IntPtr(p);
  }

  public Cltpctxt(Cltpctxt ctx)
  {
    m_p = new IntPtr(ctx.m_p.ToInt64());
  }

  public override bool Equals(object obj)
  {
    return obj is Cltpctxt
           ? m_p == ((Cltpctxt)obj).m_p
           : false;
  }

  public override int GetHashCode()
  {
    return m_p.GetHashCode();
  }

  public override string ToString()
  {
    return m_p.ToString();
  }

  // Implicite conversions to a base type
  public static implicit operator IntPtr(Cltpctxt ctx)
  {
    return ctx.m_p;
  }

  public static implicit operator Int64(Cltpctxt ctx)
  {
    return ctx.m_p.ToInt64();
  }

  // comparison operators
  public static bool operator ==(Cltpctxt ctx1, Cltpctxt ctx2)
  {
    // Two nulls, or the same instance twice, count as equal. A single null counts as unequal, so a
    // comparison with null never reaches Equals.
    if (object.ReferenceEquals(ctx1, ctx2)) return true;
    if ((object)ctx1 == null || (object)ctx2 == null) return false;

    return ctx1.Equals(ctx2);
  }

  public static bool operator !=(Cltpctxt ctx1, Cltpctxt ctx2)
  {
    return !(ctx1 == ctx2);
  }
}
} // namespace lanlador
