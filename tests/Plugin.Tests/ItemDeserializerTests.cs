/*
 * Feeds JSON replies through JsonConvert with ItemDeserializer registered. Each entry in Items
 * must come back as the class its ObjectType names, with that class's own fields filled. A single
 * ObjectType the converter does not know must make the whole read throw.
 */
using System;
using Newtonsoft.Json;
using Plugin.JSONobjects;
using Xunit;

namespace Plugin.Tests
{
    public class ItemDeserializerTests
    {
        static RootObject read(string json)
        {
            // The converter is passed in the call itself, so these tests use no global serializer
            // settings.
            return JsonConvert.DeserializeObject<RootObject>(json, new JsonConverter[] { new ItemDeserializer() });
        }

        [Fact]
        public void ItemsComeBackAsTheTypeTheirObjectTypeNames()
        {
            RootObject root = read(@"{""Result"":""OK"",""Details"":[],""Items"":[
                {""ObjectType"":""FOLDER"",""ID"":7,""Name"":""Plans"",""NrChildren"":2,""Access"":{""ADD_SUBFOLDER"":true}},
                {""ObjectType"":""DOCUMENT"",""ID"":8,""DocumentID"":8,""FolderID"":7,""Name"":""a.dwg""},
                {""ObjectType"":""PROJECT"",""ID"":9,""Name"":""Harbour"",""AdminFieldsPresent"":true},
                {""ObjectType"":""DOCUMENTSTATUS"",""ID"":10,""ProjectID"":9}]}");

            // Assert.IsType checks the exact type and returns the cast object, so each line can
            // then read fields that only that class has.
            Folder folder = Assert.IsType<Folder>(root.Items[0]);
            Assert.Equal(2, folder.NrChildren);
            Assert.True(folder.Access.ADD_SUBFOLDER);
            Assert.Equal(7, Assert.IsType<Document>(root.Items[1]).FolderID);
            Assert.True(Assert.IsType<Project>(root.Items[2]).AdminFieldsPresent);
            Assert.Equal(9, Assert.IsType<DocumentStatus>(root.Items[3]).ProjectID);
        }

        [Fact]
        public void AnUnknownObjectTypeFailsTheWholeResponse()
        {
            // The bad entry comes after a good FOLDER entry, and the deserialize call still
            // throws, so no partly filled RootObject comes back.
            Assert.Throws<NotSupportedException>(() => read(@"{""Result"":""OK"",""Items"":[
                {""ObjectType"":""FOLDER"",""ID"":1},{""ObjectType"":""USER"",""ID"":2}]}"));
        }
    }
}
