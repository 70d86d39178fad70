// Checks the name and serial given as arguments: part-example.exe <name> <serial>
class Program
{
    static void Main(string[] args)
    {
        new MyDynamicType().o(args[0], args[1]);
    }
}
