using System; using System.IO; using System.Configuration; using Xunit;
public class Smoke { [Fact] public void Cwd() { Console.WriteLine(Directory.GetCurrentDirectory()); Assert.Equal("TestStore", ConfigurationSettings.AppSettings["DataStorePath"]); Assert.True(File.Exists(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "feeds.xml"))); } }
