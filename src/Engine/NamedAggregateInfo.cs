/*
 * NameInfo variant for named aggregates, adding no state or behaviour.
 */
namespace Almevex.Engine
{
public class NamedAggregateInfo : NameInfo {
	public NamedAggregateInfo (string name, string package, string qualifiedName)
	: base(name, package, qualifiedName) {
	}
}

}
