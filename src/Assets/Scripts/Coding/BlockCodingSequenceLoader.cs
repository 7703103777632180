/*
 * Each dance book is kept as one JSON file named after the book. write and parse convert between
 * BookData and that JSON. Save snapshots the open CodingBook through ReadContainers. The favourite
 * flag lives only in the file, so writes carry it over by reading it back first. LoadBooks orders
 * books by their time field, and DeleteOldestBook uses that order to remove one book once the
 * library reaches maxBooks.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SimpleJSON;
using UnityEngine;

public class BookData {
    public string name;
    public int time;
    public int song;
    public int color;
    /// <summary>
    /// Stays true for a book that Load cannot find.
    /// </summary>
    public bool isNew = true;
    //per container: the command type, and the secondary type of a combined block
    public List<List<int>> data = new List<List<int>>();
}

//the dance books, one file each under localuser (so a reset of the app clears them)
public class BlockCodingSequenceLoader : MonoBehaviour {
    public static BlockCodingSequenceLoader instance;

    //how many books the library keeps
    public int maxBooks = 23;

    void Awake() {
        instance = this;
    }

    string folder {
        get {
            string path = Application.persistentDataPath + "/localuser/books/";
            // Creating the folder on every access means the reads and listings below never meet a
            // missing folder.
            Directory.CreateDirectory(path);
            return path;
        }
    }

    JSONNode read(string name) {
        string path = folder + name + ".json";
        // Gives null for a null name or a missing file, and callers check for it.
        return name != null && File.Exists(path) ? JSONNode.LoadFromFile(path) : null;
    }

    public List<string> GetBooks() {
        // Book names come back in ordinal order.
        return Directory.GetFiles(folder, "*.json").Select(f => Path.GetFileNameWithoutExtension(f)).OrderBy(n => n, System.StringComparer.Ordinal).ToList();
    }

    public List<BookData> LoadBooks(bool newestFirst) {
        // Books are sorted oldest first by their stored time. The sort is stable, so books with
        // equal times keep name order; newestFirst reverses the whole list.
        List<BookData> books = GetBooks().Select(n => parse(read(n))).OrderBy(b => b.time).ToList();
        if (newestFirst) {
            books.Reverse();
        }
        return books;
    }

    public List<string> GetFavorites() {
        return GetBooks().Where(CheckFavorite).ToList();
    }

    public bool CheckFavorite(string name) {
        JSONNode node = read(name);
        // A missing book counts as not favourite.
        return node != null && node["favorite"].AsBool;
    }

    public string GetMostRecentBook() {
        BookData book = LoadBooks(true).FirstOrDefault();
        // Gives null when there are no books.
        return book == null ? null : book.name;
    }

    public int getBookColor(string name) {
        JSONNode node = read(name);
        return node == null ? 0 : node["color"].AsInt;
    }

    //keeps the library bounded: a full library loses its oldest book, favourites last
    public void DeleteOldestBook() {
        List<BookData> books = LoadBooks(false);
        // Acts only at or above the limit and deletes a single file. With maxBooks 23, a library
        // of 23 books loses one, and one of 22 is left alone.
        if (books.Count < maxBooks) {
            return;
        }
        // Takes the oldest book that is not a favourite, or the oldest of all when every book is a
        // favourite.
        BookData oldest = books.FirstOrDefault(b => !CheckFavorite(b.name)) ?? books[0];
        File.Delete(folder + oldest.name + ".json");
    }

    public void SaveNewBook(BookData bd) {
        // Written as not favourite, which overwrites the flag of any existing file with the same
        // name.
        write(bd, false);
    }

    public BookData Load(string name) {
        JSONNode node = read(name);
        if (node == null) {
            BookData bd = new BookData();
            bd.name = name;
            return bd;
        }
        return parse(node);
    }

    //saves the open book (null: the one SaveManager has loaded) from the coding scene
    public void Save(string name) {
        CodingBook book = CodingBook.instance;
        BookData bd = new BookData();
        bd.name = name ?? SaveManager.LoadedCodingBook;
        bd.time = book.time;
        bd.song = book.songMenu.selectedSongIndex;
        bd.color = book.color;
        bd.isNew = book.isNew;
        bd.data = ReadContainers(book);
        // The flag is read from the file before it is overwritten, so a favourite stays one when
        // it is saved again.
        write(bd, CheckFavorite(bd.name));
    }

    public void MarkFavorite(string name) {
        JSONNode node = read(name);
        // Changes only the flag in the saved file. FavoriteBookButton calls Save first, so the
        // file holds the current blocks.
        node["favorite"].AsBool = true;
        node.SaveToFile(folder + name + ".json");
    }

    public static List<List<int>> ReadContainers(CodingBook book) {
        List<List<int>> data = new List<List<int>>();
        foreach (BlockContainer container in book.containerList) {
            BlockCommand command = container.assignedCommand;
            // Empty containers and the phantom block are skipped, so the data holds only placed
            // blocks, in container order.
            if (command == null || command == book.phantomCommand) {
                continue;
            }
            List<int> types = new List<int>{(int)command.type};
            if (command is CombinedBlockCommand combined) {
                // A combined block stores two ints, its primary type first.
                types.Add((int)combined.secondaryType);
            }
            data.Add(types);
        }
        return data;
    }

    void write(BookData bd, bool favorite) {
        JSONClass node = new JSONClass();
        node["name"] = new JSONData(bd.name);
        node["time"].AsInt = bd.time;
        node["song"].AsInt = bd.song;
        node["color"].AsInt = bd.color;
        node["isNew"].AsBool = bd.isNew;
        node["favorite"].AsBool = favorite;
        JSONArray data = new JSONArray();
        foreach (List<int> types in bd.data) {
            JSONArray container = new JSONArray();
            foreach (int type in types) {
                // Types are written as strings, and parse reads them back with AsInt.
                container.Add(new JSONData(type.ToString()));
            }
            data.Add(container);
        }
        node["data"] = data;
        node.SaveToFile(folder + bd.name + ".json");
    }

    BookData parse(JSONNode node) {
        BookData bd = new BookData();
        // The name comes from inside the file, not from the file name.
        bd.name = node["name"].Value;
        bd.time = node["time"].AsInt;
        bd.song = node["song"].AsInt;
        bd.color = node["color"].AsInt;
        bd.isNew = node["isNew"].AsBool;
        foreach (JSONNode container in node["data"].Childs) {
            bd.data.Add(container.Childs.Select(t => t.AsInt).ToList());
        }
        return bd;
    }
}
