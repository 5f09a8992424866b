/*
 * Declares a SimpleJson strategy that does no real conversion, plus a plain pair of an id and a
 * count.
 */
using System;

class EmptySerialzerStrategy : SimpleJson.IJsonSerializerStrategy
{
    public static EmptySerialzerStrategy EMPTY = new EmptySerialzerStrategy();

    public virtual bool TrySerializeNonPrimitiveObject(object input, out object output)
    {
        // Reporting success with placeholder text makes every non-primitive value serialize as
        // that string instead of failing.
        output = "not supported";
        return true;
    }

    public object DeserializeObject(object value, Type type)
    {
        return null;
    }
}

public struct ID_Count
{
    public string id;
    public int count;
    public ID_Count(string id, int count)
    {
        this.id = id;
        this.count = count;
    }
}
