using System.Collections.Immutable;

namespace Master.Store.Models
{
    /// <summary>
    /// Immutable store of entities by key plus their insertion order; every change returns a new
    /// container, or this same instance when the change is rejected.
    /// </summary>
    public class EntityContainer<TKey, TEntity>
        where TKey : IEquatable<TKey>
        where TEntity : FluxorEntity<TKey>
    {
        /// <summary>
        /// Base entity constructor, creates empty containers
        /// </summary>
        public EntityContainer()
        {
            ById = ImmutableDictionary<TKey, TEntity>.Empty;
            Ids = ImmutableList<TKey>.Empty;
        }

        /// <summary>
        /// Allows to create a container with a collection of entities
        /// </summary>
        /// <param name="entities"></param>
        public EntityContainer(IList<TEntity> entities)
        {
            // Duplicate Ids in the input make ToImmutableDictionary throw, so the list must hold
            // unique Ids.
            ById = entities.ToImmutableDictionary(x => x.Id, v => v);
            Ids = entities.Select(x => x.Id).ToImmutableList();
        }

        /// <summary>
        /// Constructor for use by change methods
        /// </summary>
        /// <param name="byId"></param>
        /// <param name="ids"></param>
        private EntityContainer(ImmutableDictionary<TKey, TEntity> byId, ImmutableList<TKey> ids)
        {
            ById = byId;
            Ids = ids;
        }

        /// <summary>
        /// (Immutable) collection of entities accessible by Key
        /// </summary>
        public ImmutableDictionary<TKey, TEntity> ById { get; private set; }

        /// <summary>
        /// (Immutable) collection of unique keys in positional order in the Entities
        /// </summary>
        public ImmutableList<TKey> Ids { get; private set; }

        /// <summary>
        /// Adds an entity to the container
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        public EntityContainer<TKey, TEntity> Add(TEntity entity)
        {
            // An Id already present leaves the container unchanged rather than overwriting; use
            // Replace for updates.
            if (ById.ContainsKey(entity.Id))
            {
                return this;
            }

            var newById = ById.Add(entity.Id, entity);
            var newIds = Ids.Add(entity.Id);
            EntityContainer<TKey, TEntity> newState = new(newById, newIds);
            return newState;
        }

        /// <summary>
        /// Adds a range of entities to the container
        /// </summary>
        /// <param name="entities">Entities to add</param>
        /// <returns>Entity container</returns>
        public EntityContainer<TKey, TEntity> AddRange(List<TEntity> entities)
        {
            // All or nothing: if any Id is already stored, none of the entities is added.
            if (entities.Any(entityItem => ById.ContainsKey(entityItem.Id)))
            {
                return this;
            }

            // Duplicate Ids within the input list itself make AddRange throw here, because the
            // check above only compares against stored keys.
            var newById = ById.AddRange(entities.Select(entityItem => new KeyValuePair<TKey, TEntity>(entityItem.Id, entityItem)));
            var newIds = Ids.AddRange(entities.Select(entityItem => entityItem.Id));
            EntityContainer<TKey, TEntity> newState = new(newById, newIds);
            return newState;
        }

        /// <summary>
        /// Replaces the entity for another entity with the same Id in the container
        /// </summary>
        /// <param name="entity">Replacement entity with an Id</param>
        /// <returns>new state</returns>
        public EntityContainer<TKey, TEntity> Replace(TEntity entity)
        {
            if (!ById.ContainsKey(entity.Id))
            {
                return this;
            }

            // Ids stays untouched, so the replaced entity keeps its position.
            var newById = ById.SetItem(entity.Id, entity);
            EntityContainer<TKey, TEntity> newState = new(newById, Ids);
            return newState;
        }

        /// <summary>
        /// Replaces a range of entities if all are present
        /// </summary>
        /// <param name="entities">Entities to replace (Based on Id)</param>
        /// <returns>New state, unchanged if any of the entities are no present</returns>
        public EntityContainer<TKey, TEntity> ReplaceRange(IEnumerable<TEntity> entities)
        {
            // Materialised once so the lookup pass and the rebuild below see the same entities
            // even if the source is a lazy sequence.
            var entityList = entities.ToList();
            foreach (var entity in entityList)
            {
                if (!ById.ContainsKey(entity.Id))
                {
                    return this;        // If any of the entities is not present; cancel
                }
            }

            // Removing then re-adding keys swaps the values; Ids is reused, so positions do not
            // change.
            var newById = ById.RemoveRange(entityList.Select(k => k.Id));
            newById = newById.AddRange(entityList.Select(e => new KeyValuePair<TKey, TEntity>(e.Id, e)));
            EntityContainer<TKey, TEntity> newState = new(newById, Ids);
            return newState;
        }

        /// <summary>
        /// Removes the entity for another entity with the same Id from the container
        /// </summary>
        /// <param name="entity">Entity to remove (based on Id)</param>
        /// <returns>new state</returns>
        public EntityContainer<TKey, TEntity> Remove(TEntity entity)
        {
            if (!ById.ContainsKey(entity.Id))
            {
                return this;
            }

            var newById = ById.Remove(entity.Id);
            // ImmutableList.Remove drops the first matching key, and Ids holds each key once.
            var newIds = Ids.Remove(entity.Id);
            EntityContainer<TKey, TEntity> newState = new(newById, newIds);
            return newState;
        }

        /// <summary>
        /// Removes a range of entities from the container
        /// </summary>
        /// <param name="entities">entities to remove, based on Id</param>
        /// <returns></returns>
        public EntityContainer<TKey, TEntity> RemoveRange(params TEntity[] entities)
        {
            // All or nothing: one unknown Id cancels the whole removal.
            if (entities.Any(entity => !ById.ContainsKey(entity.Id)))
            {
                return this;
            }

            var keysToRemove = entities.Select(e => e.Id).ToList();
            var newById = ById.RemoveRange(keysToRemove);
            // Both collections must lose the same keys to keep ById and Ids in step.
            var newIds = Ids.RemoveRange(keysToRemove);
            EntityContainer<TKey, TEntity> newState = new(newById, newIds);
            return newState;
        }

        /// <summary>
        /// Removes an entity from the container based on its Key value
        /// </summary>
        /// <param name="keys">collection of Entity keys to remove</param>
        /// <returns></returns>
        public EntityContainer<TKey, TEntity> RemoveRangeById(params TKey[] keys)
        {
            // Same all-or-nothing rule as RemoveRange, keyed directly by Id.
            if (keys.Any(key => !ById.ContainsKey(key)))
            {
                return this;
            }

            var newById = ById.RemoveRange(keys);
            var newIds = Ids.RemoveRange(keys);
            EntityContainer<TKey, TEntity> newState = new(newById, newIds);
            return newState;
        }

        /// <summary>
        /// Returns an entity based on its Position in the container
        /// </summary>
        /// <param name="position"></param>
        /// <returns></returns>
        public TEntity? this[int position] => GetByPosition(position);

        /// <summary>
        /// Out-of-range positions, including negative ones, give default (null) instead of
        /// throwing.
        /// </summary>
        private TEntity? GetByPosition(int position)
        {
            if (position < 0 || position >= Ids.Count)
            {
                return default(TEntity);
            }

            var key = Ids[position];
            // Safe lookup only while every key in Ids also exists in ById, which all change
            // methods preserve.
            return ById[key];
        }

        /// <summary>
        /// Missing keys give default rather than throwing.
        /// </summary>
        public TEntity? GetByKey(TKey key)
        {
            if (ById.TryGetValue(key, out TEntity? value))
                return value;
            return default(TEntity);
        }
    }
}
