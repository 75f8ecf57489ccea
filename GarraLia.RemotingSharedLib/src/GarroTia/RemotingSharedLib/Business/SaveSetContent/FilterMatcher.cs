/*
 * Predicate type, so any method that takes an IFilterable and returns bool can serve as a matcher.
 */
namespace GarroTia.RemotingSharedLib.Business.SaveSetContent
{
  public delegate bool FilterMatcher(IFilterable item);
}
