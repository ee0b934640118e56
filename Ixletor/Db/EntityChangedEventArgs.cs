/*
 * Event data naming the sender, the changed entity and the changed field, all fixed at
 * construction.
 */
using System;

namespace Ixletor.Db;

public class EntityChangedEventArgs : EventArgs {
    public EntityChangedEventArgs(object source, object entity, string fieldName) {
        Source = source;
        Entity = entity;
        FieldName = fieldName;
    }

    public virtual object Source { get; }

    public virtual object Entity { get; }

    public virtual string FieldName { get; }

}
