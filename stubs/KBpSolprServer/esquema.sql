create table if not exists usuarios (usuario text primary key, clave text not null);
create table if not exists programas (programa text primary key, ruta text not null);
create table if not exists salidas (programa text, usuario text, fecha text);
create table if not exists rmt (id integer primary key autoincrement, usuario text, datos text);
insert or ignore into usuarios (usuario, clave) values ('demo', 'demo');
