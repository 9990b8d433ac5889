/*
 * Command that carries an entity to save, plus an optional originating query and user. Entity and
 * OriginalQuery have private setters, so only the constructors can assign them; User stays
 * publicly settable. Members a constructor does not take keep their defaults, such as null for
 * OriginalQuery.
 */
using DALSAFEN.Shared.Mobile.Framework.Common.Models.Users;
using DALSAFEN.Shared.Mobile.Framework.Common.Queries;

namespace DALSAFEN.Shared.Mobile.Framework.Common.Commands
{
	public class SaveEntityCommand<TEntity> : ICommand
	{
		public TEntity Entity { get; private set; }
		public IQuery OriginalQuery { get; private set; }
		public IUser User { get; set; }

		public SaveEntityCommand()
		{
		}

		public SaveEntityCommand(TEntity entity)
		{
			Entity = entity;
		}

		public SaveEntityCommand(TEntity entity, IQuery originalQuery)
		{
			Entity = entity;
			OriginalQuery = originalQuery;
		}

		public SaveEntityCommand(TEntity entity, IQuery originalQuery, IUser user)
		{
			Entity = entity;
			OriginalQuery = originalQuery;
			User = user;
		}
	}
}
