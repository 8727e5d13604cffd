using System.Linq.Expressions;

namespace Tortevik.Utils;

/// <summary>
/// Supplies functions for building predicates.
/// </summary>
public static class PredicateBuilder
{
	/// <summary>
	/// Replaces parameters inside provided expression with another specified parameters
	/// </summary>
	private class ParameterRebinder(Dictionary<ParameterExpression, ParameterExpression> map) : ExpressionVisitor
	{
		private readonly Dictionary<ParameterExpression, ParameterExpression> _map = map;

		public static Expression ReplaceParameters(Dictionary<ParameterExpression, ParameterExpression> map, Expression exp) => new ParameterRebinder(map).Visit(exp);
		protected override Expression VisitParameter(ParameterExpression p)
		{
			// Parameters missing from the map are kept as they are.
			if (_map.TryGetValue(p, out var replacement))
				p = replacement;

			return base.VisitParameter(p);
		}
	}

	#region private methods

	/// <summary>
	/// Merges (substitutes) parameters of the second expression with first's expression parameters with merging function (which wraps first and second expressions parameters matched pair)
	/// </summary>
	private static Expression<T> Compose<T>(this Expression<T> first,
											Expression<T> second,
											Func<Expression, Expression, Expression> merge)
	{
		// A null first operand returns second unchanged, so a null seed can start an And/Or chain.
		if (first is null)
			return second;

		// Maps each parameter of second to the parameter of first at the same index. Both come
		// from the same T, so the counts match.
		var firstParameterToSecondParameterMap =
			first.Parameters
			.Select((f, i) => new
			{
				f,
				s = second.Parameters[i],
			}).ToDictionary(p =>
				p.s,
				p =>
				p.f);

		// Without rebinding, the merged body would reference parameters of second that the new
		// lambda does not declare. E.g. x => x.A > 0 and y => y.B < 5 become x => x.A > 0 && x.B <
		// 5.
		var secondBody = ParameterRebinder.ReplaceParameters(firstParameterToSecondParameterMap, second.Body);

		return Expression.Lambda<T>(merge(first.Body, secondBody), first.Parameters);
	}

	#endregion private methods

	/// <summary>
	/// Always evaluates predicate to TRUE
	/// </summary>
	public static Expression<Func<T, bool>> True<T>() => param => true;

	/// <summary>
	/// Always evaluates predicate to FALSE
	/// </summary>
	public static Expression<Func<T, bool>> False<T>() => param => false;

	/// <summary>
	/// Creates predicate expression
	/// </summary>
	public static Expression<Func<T, bool>> Create<T>(Expression<Func<T, bool>> predicate) => predicate;

	/// <summary>
	/// Creates logical AND of predicates expression
	/// </summary>
	public static Expression<Func<T, bool>> And<T>(this Expression<Func<T, bool>> first,
												   Expression<Func<T, bool>> second) =>
		first.Compose(second, Expression.AndAlso);

	/// <summary>
	/// Creates logical OR of predicates expression
	/// </summary>
	public static Expression<Func<T, bool>> Or<T>(this Expression<Func<T, bool>> first,
												  Expression<Func<T, bool>> second) =>
		first.Compose(second, Expression.OrElse);

	/// <summary>
	/// Creates logical NOT of predicate expression
	/// </summary>
	public static Expression<Func<T, bool>> Not<T>(this Expression<Func<T, bool>> expression) =>
		Expression.Lambda<Func<T, bool>>(Expression.Not(expression.Body), expression.Parameters);
}
